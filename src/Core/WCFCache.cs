using System.Collections.Concurrent;

namespace Core
{
    /// <summary>
    /// The engine's in-process cache
    /// </summary>
    public class WCFCache
    {
        #region Variables
        private readonly ConcurrentDictionary<string, object> items = new ConcurrentDictionary<string, object>();
        public static WCFCache Current { get; } = new WCFCache();
        #endregion

        /// <summary>
        /// The value kept under a key; null when absent
        /// </summary>
        public object this[string key]
        {
            get { return items.TryGetValue(key, out object value) ? value : null; }
            set { items[key] = value; }
        }
    }
}
