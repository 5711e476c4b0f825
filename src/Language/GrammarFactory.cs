using System.Collections.Generic;
using System.Linq;

namespace BrileDor.Language
{
    public static class GrammarFactory
    {
        /// <summary>
        /// Lists the items as "a, b and c"; when that is longer than maxLength, gives the count
        /// followed by countSuffix instead, e.g. "5 servers".
        /// </summary>
        public static string StringListToString(List<string> items, int maxLength, string countSuffix)
        {
            string text = items.Count < 2 ? string.Join("", items)
                : string.Join(", ", items.Take(items.Count - 1)) + " and " + items.Last();
            return text.Length > maxLength ? items.Count + countSuffix : text;
        }
    }
}
