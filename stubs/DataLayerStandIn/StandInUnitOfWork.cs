// Stand-in for DataLayerEF's UnitOfWork and UnitOfWorkFactory over SQL Server (not installable
// here): units of work over the shared in-memory StandInStore, with Entity Framework's tracking
// rules as the agent relies on them.
using System;
using System.Collections.Generic;
using System.Linq;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayer.StandIn
{
    /// <summary>
    /// Like an EF context: each entity read is this unit of work's own tracked copy (the same
    /// instance when read again); Add, Update and changes made to tracked entities reach the store
    /// only on Commit, so a unit of work disposed without Commit changes nothing.
    /// </summary>
    public class StandInUnitOfWork : IUnitOfWork
    {
        private readonly List<Entry> _entries = new List<Entry>();

        /// <summary>The one constructor, so Unity builds it from the store registered as an instance.</summary>
        public StandInUnitOfWork(StandInStore store)
        {
            Store = store;
            VenueRepository = new StandInVenueRepository(this);
            AccountRepository = new StandInAccountRepository(this);
            MessageRepository = new StandInMessageRepository(this);
            NotificationRepository = new StandInNotificationRepository(this);
            ConfigParamRepository = new StandInConfigParamRepository(this);
        }

        public IVenueRepository VenueRepository { get; }

        public IAccountRepository AccountRepository { get; }

        public IMessageRepository<Message> MessageRepository { get; }

        public IMessageRepository<Notification> NotificationRepository { get; }

        public IConfigParamRepository ConfigParamRepository { get; }

        internal StandInStore Store { get; }

        /// <summary>The tracked entity with this key, else the stored row (now tracked), else null.</summary>
        internal T Find<T>(object key) where T : class
        {
            var row = Tracked<T>(StandInStore.NormalizeKey(key))?.Entity as T ?? Store.Find<T>(key);
            return row == null ? null : Track(row);
        }

        /// <summary>The stored rows as they are now; rows already tracked come back as the tracked instance.</summary>
        internal IQueryable<T> Query<T>() where T : class
        {
            return Store.All<T>().Select(Track).ToList().AsQueryable();
        }

        internal void Add(object entity)
        {
            _entries.Add(new Entry { Entity = entity, Added = true });
        }

        /// <summary>
        /// Marks the entity modified, attaching it when not tracked; another tracked instance with
        /// the same key fails, as EF's Attach does.
        /// </summary>
        internal void Update<T>(T entity) where T : class
        {
            var entry = _entries.FirstOrDefault(e => ReferenceEquals(e.Entity, entity));
            if (entry == null)
            {
                var key = StandInStore.KeyOf(entity);
                if (Tracked<T>(key) != null)
                {
                    throw new InvalidOperationException($"Attaching an entity of type '{typeof(T)}' failed because another entity of the same type already has the same primary key value.");
                }

                _entries.Add(entry = new Entry { Entity = entity, Key = key });
            }

            entry.Modified = !entry.Added;
        }

        /// <summary>
        /// Writes the added entities (their Account giving the foreign key), and the tracked ones
        /// updated or changed since read, in one step under the store's lock. Returns the number
        /// of rows written (a message with its hops and fields).
        /// </summary>
        public int Commit()
        {
            var count = 0;
            lock (Store.SyncRoot)
            {
                foreach (var entry in _entries)
                {
                    if (entry.Added)
                    {
                        var account = entry.Entity.GetType().GetProperty(nameof(Venue.Account));
                        if (account?.GetValue(entry.Entity) is Account linked)
                        {
                            entry.Entity.GetType().GetProperty(nameof(Venue.AccountId)).SetValue(entry.Entity, linked.Id);
                        }

                        Store.Insert(entry.Entity);
                        entry.Key = StandInStore.KeyOf(entry.Entity);
                        entry.Added = false;
                        var message = entry.Entity as Message;
                        count += 1 + (message?.Hops?.Count ?? 0) + (message?.Fields?.Count ?? 0);
                    }
                    else if (entry.Modified || !entry.Original.SequenceEqual(StandInStore.Columns(entry.Entity)))
                    {
                        Store.Replace(entry.Entity);
                        count++;
                    }

                    entry.Modified = false;
                    entry.Original = StandInStore.Columns(entry.Entity);
                }
            }

            return count;
        }

        public void Dispose()
        {
            _entries.Clear();
        }

        private Entry Tracked<T>(object key)
        {
            return _entries.FirstOrDefault(e => !e.Added && e.Entity is T && Equals(e.Key, key));
        }

        /// <summary>
        /// Tracks a row just read unless one with its key is tracked, and loads its navigation
        /// properties from the same unit of work, as EF's lazy loading does.
        /// </summary>
        private T Track<T>(T row) where T : class
        {
            var key = StandInStore.KeyOf(row);
            var tracked = Tracked<T>(key);
            if (tracked != null)
            {
                return (T)tracked.Entity;
            }

            _entries.Add(new Entry { Entity = row, Key = key, Original = StandInStore.Columns(row) });
            switch (row)
            {
                case Venue venue:
                    venue.Account = venue.AccountId == null ? null : Find<Account>(venue.AccountId);
                    break;
                case Message message:
                    message.Account = message.AccountId == null ? null : Find<Account>(message.AccountId);
                    message.Hops?.ForEach(h => h.Message = message);
                    message.Fields?.ForEach(f => f.Message = message);
                    break;
                case Notification notification:
                    notification.Account = notification.AccountId == null ? null : Find<Account>(notification.AccountId);
                    break;
            }

            return row;
        }

        private class Entry
        {
            public object Entity;
            public object Key;
            public object[] Original;
            public bool Added;
            public bool Modified;
        }
    }

    /// <summary>Each call returns a new unit of work over the one store; the caller disposes it.</summary>
    public class StandInUnitOfWorkFactory : IUnitOfWorkFactory
    {
        private readonly StandInStore _store;

        public StandInUnitOfWorkFactory(StandInStore store)
        {
            _store = store;
        }

        public IUnitOfWork CreateUnitOfWork()
        {
            return new StandInUnitOfWork(_store);
        }
    }
}
