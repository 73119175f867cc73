/*
 * Converts a string list to one comma-separated string and back, used for the unmapped list
 * properties of entities.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TORBETOR.CNext.Agent.Domain
{
    public static class PropertyExtension
    {
        private const string Separator = ",";
        public static string Join(this IEnumerable<string> values)
        {
            // Null stays null and empty entries are dropped, so ["a", "", "b"] becomes "a,b".
            return values != null ? string.Join(Separator, values.Where(x => !string.IsNullOrEmpty(x))) : null;
        }

        public static List<string> DisJoin(this string toSplit)
        {
            // Null gives null and "" gives an empty list, while "a,,b" splits into a and b.
            if (toSplit == null) return null;
            if (toSplit == "") return new List<string>();
            return toSplit.Split(new[] {Separator}, StringSplitOptions.RemoveEmptyEntries).ToList();
        }
    }
}
