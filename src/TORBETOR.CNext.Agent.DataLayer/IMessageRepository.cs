/*
 * Declares an int-keyed repository for class entities, adding old-message cleanup and deletion of
 * a given sent batch.
 */
namespace TORBETOR.CNext.Agent.DataLayer
{
    using System.Collections.Generic;
    using TORBETOR.Utility.Datalayer;

    public interface IMessageRepository<TMessageEntity> : IBaseRepository<TMessageEntity, int>
        where TMessageEntity : class
    {
        void CleanOldMessage();
        void DeleteSentMessages(IEnumerable<TMessageEntity> sentMessages);
    }
}
