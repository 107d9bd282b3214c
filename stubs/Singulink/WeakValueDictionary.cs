// Stand-in for Singulink.Collections.WeakValueDictionary (no registry serves that package here):
// only the members GameDataBase calls, holding each value through a weak reference.
namespace Singulink.Collections
{
    public class WeakValueDictionary<TKey, TValue> where TKey : notnull where TValue : class
    {
        private readonly Dictionary<TKey, WeakReference<TValue>> entries = new();

        /// <summary>
        /// False when the key is unknown or its value has been collected.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            value = null;
            return entries.TryGetValue(key, out var reference) && reference.TryGetTarget(out value);
        }

        public TValue this[TKey key]
        {
            set => entries[key] = new WeakReference<TValue>(value);
        }
    }
}
