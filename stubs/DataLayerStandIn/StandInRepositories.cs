// Stand-in for DataLayerEF's repositories over SQL Server (not installable here): the five
// repositories of the DataLayer interfaces over a StandInUnitOfWork, with the rules of the EF
// ones; where those run SQL at once (CleanOldMessage, DeleteSentMessages), the store is changed at
// once.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TORBETOR.CNext.Agent.Domain;
using TORBETOR.Utility.Datalayer;

namespace TORBETOR.CNext.Agent.DataLayer.StandIn
{
    public class StandInRepository<TEntity, TKey> : IBaseRepository<TEntity, TKey> where TEntity : class
    {
        public StandInRepository(StandInUnitOfWork unitOfWork)
        {
            UnitOfWork = unitOfWork;
        }

        protected StandInUnitOfWork UnitOfWork { get; }

        public TEntity Get(TKey id) => UnitOfWork.Find<TEntity>(id);

        public IQueryable<TEntity> Get() => UnitOfWork.Query<TEntity>();

        public void Add(TEntity entity) => UnitOfWork.Add(entity);

        public virtual void Update(TEntity entity) => UnitOfWork.Update(entity);
    }

    public class StandInAccountRepository : StandInRepository<Account, string>, IAccountRepository
    {
        public StandInAccountRepository(StandInUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }

    public class StandInVenueRepository : StandInRepository<Venue, int>, IVenueRepository
    {
        public StandInVenueRepository(StandInUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        /// <summary>The first active venue with its Account, or null.</summary>
        public Venue GetActiveVenue() => Get().FirstOrDefault(v => v.Active);

        /// <summary>Only clears the flag; saved when the unit of work commits.</summary>
        public void DisableActiveVenue()
        {
            var venue = GetActiveVenue();
            if (venue != null)
                venue.Active = false;
        }
    }

    public class StandInConfigParamRepository : StandInRepository<ConfigParam, string>, IConfigParamRepository
    {
        public StandInConfigParamRepository(StandInUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        /// <summary>
        /// A blank key throws, a missing key gives defaultValue, a value that cannot convert
        /// (invariant culture) is rethrown unless throwException is false.
        /// </summary>
        public T GetValue<T>(string key, T defaultValue = default(T), bool throwException = true) where T : IConvertible
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            var configParam = Get(key);
            if (configParam == null)
            {
                return defaultValue;
            }

            try
            {
                return (T)Convert.ChangeType(configParam.Value, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                if (throwException)
                {
                    throw;
                }
                return defaultValue;
            }
        }

        /// <summary>An unknown key gives an empty string and adds no row; the value is saved on Commit.</summary>
        public string UpdateValue(string key, string value)
        {
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentNullException("key");
            }

            var configParam = Get(key);
            if (configParam == null)
            {
                return string.Empty;
            }

            configParam.Value = value;

            return value;
        }
    }

    /// <summary>
    /// Job monitoring messages: Update is not implemented (as in the EF repository); deletions act
    /// on the store at once, outside any Commit.
    /// </summary>
    public class StandInMessageRepository : StandInRepository<Message, int>, IMessageRepository<Message>
    {
        public StandInMessageRepository(StandInUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        public override void Update(Message entity)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the messages (with their fields and hops) inserted more than
        /// ThresholdMessageToKeepInDays days ago, read through a new unit of work (0 when missing).
        /// </summary>
        public void CleanOldMessage()
        {
            var limit = OldestKept(UnitOfWork.Store);
            UnitOfWork.Store.Delete<Message>(m => m.InsertionDate < limit);
        }

        public void DeleteSentMessages(IEnumerable<Message> sentMessages)
        {
            var sequenceNumbers = new HashSet<long>(sentMessages.Select(m => m.SequenceNumber));
            UnitOfWork.Store.Delete<Message>(m => sequenceNumbers.Contains(m.SequenceNumber));
        }

        internal static DateTimeOffset OldestKept(StandInStore store)
        {
            using (var unitOfWork = new StandInUnitOfWork(store))
            {
                return DateTimeOffset.Now.AddDays(-unitOfWork.ConfigParamRepository.GetValue("ThresholdMessageToKeepInDays", 0));
            }
        }
    }

    /// <summary>Notifications, with the same rules as the messages; deleted by Id.</summary>
    public class StandInNotificationRepository : StandInRepository<Notification, int>, IMessageRepository<Notification>
    {
        public StandInNotificationRepository(StandInUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }

        public override void Update(Notification entity)
        {
            throw new NotImplementedException();
        }

        public void CleanOldMessage()
        {
            var limit = StandInMessageRepository.OldestKept(UnitOfWork.Store);
            UnitOfWork.Store.Delete<Notification>(n => n.InsertionDate < limit);
        }

        public void DeleteSentMessages(IEnumerable<Notification> sentMessages)
        {
            var ids = new HashSet<Guid>(sentMessages.Select(n => n.Id));
            UnitOfWork.Store.Delete<Notification>(n => ids.Contains(n.Id));
        }
    }
}
