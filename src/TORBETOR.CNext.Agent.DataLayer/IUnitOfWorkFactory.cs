/*
 * Declares a single method that yields an IUnitOfWork per call.
 */
namespace TORBETOR.CNext.Agent.DataLayer
{
    public interface IUnitOfWorkFactory
    {
        #region Public Methods and Operators

        IUnitOfWork CreateUnitOfWork();

        #endregion
    }
}
