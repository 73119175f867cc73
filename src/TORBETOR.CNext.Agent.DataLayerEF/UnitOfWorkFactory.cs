/*
 * Returns a new UnitOfWork, and with it a new database context, on each call.
 */
using TORBETOR.CNext.Agent.DataLayer;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
    public class UnitOfWorkFactory : IUnitOfWorkFactory
    {
        public IUnitOfWork CreateUnitOfWork()
        {
            return new UnitOfWork();
        }
    }
}
