/*
 * Declares a disposable unit of work exposing one repository per entity kind, so callers reach
 * venues, accounts, messages, notifications and config params through one shared object.
 */
namespace TORBETOR.CNext.Agent.DataLayer
{
    using System;
    using TORBETOR.CNext.Agent.Domain;
    using TORBETOR.Utility.Datalayer;

    public interface IUnitOfWork : IUnitOfWorkBase, IDisposable
    {
        #region Public Properties and Indexers

        IVenueRepository VenueRepository { get; }

        IAccountRepository AccountRepository { get; }

        IMessageRepository<Message> MessageRepository { get; }

        IMessageRepository<Notification> NotificationRepository { get; }

        IConfigParamRepository ConfigParamRepository { get; }
        #endregion
    }
}
