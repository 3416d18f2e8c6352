using System.Collections.Generic;

namespace Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns a new dictionary and leaves both inputs unchanged; a key present in both keeps
        /// dictB's value.
        /// </summary>
        public static IDictionary<TKey, TVal> Merge<TKey, TVal>(this IDictionary<TKey, TVal> dictA, IDictionary<TKey, TVal> dictB)
        {
            IDictionary<TKey, TVal> newDict = new Dictionary<TKey, TVal>(dictA);

            foreach (KeyValuePair<TKey, TVal> k in dictB)
            {
                newDict[k.Key] = k.Value;
            }

            return newDict;
        }
    }
}
