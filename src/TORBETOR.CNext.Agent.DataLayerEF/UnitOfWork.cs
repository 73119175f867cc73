/*
 * Groups the repositories over one CNextAgentDbContext, so changes made through any of them are
 * saved together by Commit. Each repository is created on first access and then reused. Commit
 * rethrows Entity Framework validation and update failures as new exceptions of the same type,
 * whose messages list the failing entities and which keep the original as the inner exception.
 * Disposing the unit of work disposes the shared context.
 */
using System;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Text;
using TORBETOR.CNext.Agent.DataLayer;
using TORBETOR.CNext.Agent.DataLayerEF.Repository;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayerEF
{
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Created with the unit of work and owned by it; every repository receives this same
        /// instance.
        /// </summary>
        public readonly CNextAgentDbContext Context = new CNextAgentDbContext();
        private bool _disposed;

        /// <summary>
        /// Lazy defers building each repository until its property is first read, and the lambdas
        /// capture Context so that all repositories share it.
        /// </summary>
        private readonly Lazy<IVenueRepository> _venueRepository;
        private readonly Lazy<IAccountRepository> _accountRepository;
        private readonly Lazy<IMessageRepository<Message>> _messageRepository;
        private readonly Lazy<IMessageRepository<Notification>> _notificationRepository; 
        private readonly Lazy<IConfigParamRepository> _configParamRepository;

        public IVenueRepository VenueRepository
        {
            get { return _venueRepository.Value; }
        }

        public IAccountRepository AccountRepository
        {
            get { return _accountRepository.Value; }
        }

        public IMessageRepository<Message> MessageRepository
        {
            get { return _messageRepository.Value; }
        }

        public IMessageRepository<Notification> NotificationRepository
        {
            get { return _notificationRepository.Value; }
        }

        public IConfigParamRepository ConfigParamRepository
        {
            get { return _configParamRepository.Value; }
        }

        public UnitOfWork()
        {
            _venueRepository = new Lazy<IVenueRepository>(() =>
            {
                return new VenueRepository(Context);
            });

            _accountRepository = new Lazy<IAccountRepository>(() =>
            {
                return new AccountRepository(Context);
            });

            _messageRepository = new Lazy<IMessageRepository<Message>>(() =>
            {
                return new MessageRepository(Context);
            });

            _notificationRepository = new Lazy<IMessageRepository<Notification>>(() =>
            {
                return new NotificationRepository(Context);
            });

            _configParamRepository = new Lazy<IConfigParamRepository>(() =>
            {
                return new ConfigParamRepository(Context);
            });
        }


        
        public int Commit()
        {
            try
            {
                // Returns the number of state entries written, as reported by SaveChanges.
                return Context.SaveChanges();
            }
            catch (DbEntityValidationException ex)
            {
                // One invalid Venue with two bad properties gives the header line, a "failed
                // validation" line for its type, and two "- property : error" lines.
                throw HandleDbEntityValidationException(ex);
            }
            catch (DbUpdateException dbu)
            {
                throw HandleDbUpdateException(dbu);
            }
        }

        private static DbEntityValidationException HandleDbEntityValidationException(DbEntityValidationException ex)
        {
            var sb = new StringBuilder("Entity Validation Failed - errors follow:\n");
            foreach (var eve in ex.EntityValidationErrors)
            {
                sb.AppendFormat("{0} failed validation\n", eve.Entry.Entity.GetType());
                foreach (var ve in eve.ValidationErrors)
                {
                    sb.AppendFormat("- {0} : {1}", ve.PropertyName, ve.ErrorMessage);
                    sb.AppendLine();
                }
            }
            return new DbEntityValidationException(sb.ToString(), ex);
        }

        /// <summary>
        /// Lists the type name and entity state of each entry involved in the failed save.
        /// </summary>
        private static DbUpdateException HandleDbUpdateException(DbUpdateException dbu)
        {
            var message = new StringBuilder("A DbUpdateException was caught while saving changes.\n");

            // Reading the entries can itself throw; that error is then appended so that the
            // original failure is still reported.
            try
            {
                foreach (var result in dbu.Entries)
                {
                    message.AppendFormat(
                    "Type: {0} was part of the problem. State : {1}\n",
                    result.Entity.GetType().Name, result.State);
                }
            }
            catch (Exception ex)
            {
                message.Append(string.Format("Error parsing DbUpdateException: {0}", ex));
            }

            return new DbUpdateException(message.ToString(), dbu);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The context is disposed at most once, and only on the explicit Dispose path;
            // _disposed is set either way.
            if (!_disposed)
                if (disposing)
                    Context.Dispose();
            _disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
