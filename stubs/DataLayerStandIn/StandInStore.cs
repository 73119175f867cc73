// Stand-in for the agent's SQL Server database (not installable here): the tables DataLayerEF reads
// and writes, held in memory and loaded from a JSON file of this machine's settings (ConfigParams)
// and data (accounts and venues). Nothing is written back to the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TORBETOR.CNext.Agent.Domain;

namespace TORBETOR.CNext.Agent.DataLayer.StandIn
{
    /// <summary>
    /// The shared tables, one per entity type, keyed as the database keys them (string keys without
    /// regard to case, as the default SQL Server collation compares them). Every unit of work of the
    /// agent uses one store, from several threads, so each access takes the store's lock; rows go in
    /// and out as copies, so no caller holds the store's own objects.
    /// </summary>
    public class StandInStore
    {
        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Key of a row of each table; string keys upper-cased for case-blind lookup.</summary>
        private static readonly Dictionary<Type, Func<object, object>> Keys = new Dictionary<Type, Func<object, object>>
        {
            [typeof(Venue)] = e => ((Venue)e).Id,
            [typeof(Account)] = e => ((Account)e).Id?.ToUpperInvariant(),
            [typeof(Message)] = e => ((Message)e).SequenceNumber,
            [typeof(Notification)] = e => ((Notification)e).Id,
            [typeof(ConfigParam)] = e => ((ConfigParam)e).Key?.ToUpperInvariant(),
        };

        private readonly Dictionary<Type, Dictionary<object, object>> _tables =
            Keys.Keys.ToDictionary(t => t, t => new Dictionary<object, object>());

        /// <summary>Last identity value given per table; deleted numbers are not given again.</summary>
        private readonly Dictionary<Type, long> _identities = new Dictionary<Type, long>();

        /// <summary>
        /// Loads the file: { "Settings": { key: value, … }, "Accounts": [ … ], "Venues": [ … ] }.
        /// </summary>
        public StandInStore(string path)
        {
            var content = JsonConvert.DeserializeObject<Content>(File.ReadAllText(path));
            foreach (var setting in content.Settings)
            {
                Insert(new ConfigParam { Key = setting.Key, Value = setting.Value });
            }

            content.Accounts.ForEach(Insert);
            content.Venues.ForEach(Insert);
        }

        internal object SyncRoot { get; } = new object();

        internal static object KeyOf(object entity) => Keys[entity.GetType()](entity);

        internal static object NormalizeKey(object key) => key is string text ? text.ToUpperInvariant() : key;

        /// <summary>A copy of the row with this key, or null.</summary>
        internal T Find<T>(object key) where T : class
        {
            lock (SyncRoot)
            {
                return _tables[typeof(T)].TryGetValue(NormalizeKey(key), out var row) ? (T)Copy(row) : null;
            }
        }

        /// <summary>Copies of every row, in key order as a clustered index returns them.</summary>
        internal List<T> All<T>() where T : class
        {
            lock (SyncRoot)
            {
                return _tables[typeof(T)].OrderBy(r => r.Key).Select(r => (T)Copy(r.Value)).ToList();
            }
        }

        /// <summary>
        /// Adds a copy of the row; a key of 0 is store-generated (identity), so the next number is
        /// set on the given entity first. A key already present fails, as a primary key does.
        /// </summary>
        internal void Insert(object entity)
        {
            lock (SyncRoot)
            {
                var type = entity.GetType();
                _identities.TryGetValue(type, out var last);
                if (entity is Message message && message.SequenceNumber == 0)
                {
                    message.SequenceNumber = last + 1;
                    message.Hops?.ForEach(h => h.MessageSequenceNumber = message.SequenceNumber);
                    message.Fields?.ForEach(f => f.MessageSequenceNumber = message.SequenceNumber);
                }
                else if (entity is Venue venue && venue.Id == 0)
                {
                    venue.Id = (int)last + 1;
                }

                var table = _tables[type];
                var key = KeyOf(entity);
                if (table.ContainsKey(key))
                {
                    throw new InvalidOperationException($"Violation of PRIMARY KEY: {entity.GetType().Name} '{key}' already exists.");
                }

                table.Add(key, Copy(entity));
                if (key is int || key is long)
                {
                    _identities[type] = Math.Max(last, Convert.ToInt64(key));
                }
            }
        }

        /// <summary>Replaces the row with a copy of the entity; a row gone meanwhile fails.</summary>
        internal void Replace(object entity)
        {
            lock (SyncRoot)
            {
                var table = _tables[entity.GetType()];
                var key = KeyOf(entity);
                if (!table.ContainsKey(key))
                {
                    throw new InvalidOperationException($"Store update affected 0 rows: {entity.GetType().Name} '{key}' no longer exists.");
                }

                table[key] = Copy(entity);
            }
        }

        /// <summary>Deletes every row of T that matches, at once.</summary>
        internal void Delete<T>(Func<T, bool> predicate)
        {
            lock (SyncRoot)
            {
                var table = _tables[typeof(T)];
                foreach (var key in table.Where(r => predicate((T)r.Value)).Select(r => r.Key).ToList())
                {
                    table.Remove(key);
                }
            }
        }

        /// <summary>
        /// A detached copy: the lists are new (hops and fields copied in turn), and the navigation
        /// properties to other rows (Account, the owning Message) are cleared; rows keep only the
        /// foreign keys.
        /// </summary>
        internal static object Copy(object entity)
        {
            var copy = MemberwiseCloneMethod.Invoke(entity, null);
            foreach (var property in entity.GetType().GetProperties().Where(p => p.CanWrite))
            {
                var type = property.PropertyType;
                if (type == typeof(string) || type.IsValueType)
                {
                    continue;
                }

                var value = property.GetValue(entity);
                if (value is IList list)
                {
                    var newList = (IList)Activator.CreateInstance(type);
                    foreach (var item in list)
                    {
                        newList.Add(item is string ? item : Copy(item));
                    }

                    property.SetValue(copy, newList);
                }
                else
                {
                    property.SetValue(copy, null);
                }
            }

            return copy;
        }

        /// <summary>The stored columns of an entity (its value-typed and string properties).</summary>
        internal static object[] Columns(object entity)
        {
            return entity.GetType().GetProperties()
                .Where(p => p.PropertyType == typeof(string) || p.PropertyType.IsValueType)
                .Select(p => p.GetValue(entity)).ToArray();
        }

        private class Content
        {
            public Dictionary<string, string> Settings { get; set; } = new Dictionary<string, string>();

            public List<Account> Accounts { get; set; } = new List<Account>();

            public List<Venue> Venues { get; set; } = new List<Venue>();
        }
    }
}
