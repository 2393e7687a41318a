/*
 * Static helpers that hash a sequence, compare two dictionaries by their key-value pairs, and join
 * lists into one ':'-separated string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ObriRa.DALNOLOR.WelranoPlatformAgent.Utils
{
    public class CollectionUtils
    {
        /// <summary>
        /// This hash depends on element order. It starts at 17, and for each element multiplies by
        /// 23 and adds that element's hash. Example: element hashes 1 and 2 give (17*23+1)*23+2 =
        /// 9018. A null sequence returns 17, the same as an empty one, and each element must be
        /// non-null.
        /// </summary>
        public static int GetHashCode(IEnumerable enumerable)
        {
            int hash = 17;

            if (enumerable == null)
            {
                return hash;
            }

            foreach (var element in enumerable)
            {
                hash = hash * 23 + element.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Compare two dictionaries by structure.
        /// </summary>
        public static bool DictionaryEquals<TKey, TValue>(Dictionary<TKey, TValue> one, Dictionary<TKey, TValue> two)
        {
            // Either argument being null gives false, even when both are null.
            if (one == null || two == null)
            {
                return false;
            }

            // direct reference comparison.
            if (ReferenceEquals(one, two))
            {
                return true;
            }

            // fail fast due to different count.
            if (one.Count != two.Count)
            {
                return false;
            }

            // Once the counts match, Except finds the pairs in one that are not in two, comparing
            // each pair by default equality. No such pair means both dictionaries hold the same
            // pairs.
            return !one.Except(two).Any();
        }

        /// <summary>
        /// Joins a list of chambers to a ":" seperated string.
        /// </summary>
        /// <returns>Returns a ":" seperated string.</returns>
        public static string JoinList(List<DataModel.Chamber> chamberList)
        {
            // Each chamber is written through its ToString.
            return string.Join(":", chamberList);
        }

        public static string JoinList(List<string> stringList)
        {
            return string.Join(":", stringList);
        }

        public static string JoinList(IEnumerable<string> stringList)
        {
            return string.Join(":", stringList);
        }
    }
}
