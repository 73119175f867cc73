using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;

namespace TORBETOR.Utility
{
    /// <summary>
    /// A set whose items are forgotten once they are older than the duration; a timer sweeps the
    /// expired items every clean interval.
    /// </summary>
    public class ExpirableList<T>
    {
        private readonly ConcurrentDictionary<T, DateTime> _items = new ConcurrentDictionary<T, DateTime>();
        private readonly TimeSpan _duration;
        private readonly Timer _timer;

        public ExpirableList(TimeSpan cleanInterval, TimeSpan duration)
        {
            _duration = duration;
            _timer = new Timer(_ => Clean(), null, cleanInterval, cleanInterval);
        }

        public void Add(T item)
        {
            _items[item] = DateTime.UtcNow + _duration;
        }

        public bool Contains(T item)
        {
            return _items.TryGetValue(item, out var expiry) && expiry > DateTime.UtcNow;
        }

        private void Clean()
        {
            var now = DateTime.UtcNow;
            foreach (var expired in _items.Where(i => i.Value <= now).Select(i => i.Key).ToList())
            {
                _items.TryRemove(expired, out _);
            }
        }
    }
}
