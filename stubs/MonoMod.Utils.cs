// Working replacement for the one member of MonoMod.Utils that the plugin uses, which is not
// served here: AddRange adds one Dictionary's entries to another.
using System.Collections.Generic;

namespace MonoMod.Utils
{
    public static class Extensions
    {
        public static void AddRange<TKey, TValue>(this Dictionary<TKey, TValue> dict, Dictionary<TKey, TValue> other)
        {
            foreach(KeyValuePair<TKey, TValue> entry in other)
                dict[entry.Key] = entry.Value;
        }
    }
}
