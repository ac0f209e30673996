/*
 * Holds a 31-multiplier string hash, where "ab" gives 97*31+98=3105, and a first-letter title-case
 * extension.
 */
using System.Linq;

namespace DataStore.Utils;


public static class MiscUtils
{
    public static int GetHashCode(string value) =>
        value.Aggregate(0, (acc, x) => acc * 31 + x);
    
    public static string ToTitleCase(this string value) =>
        value.Length == 0 ? value : $"{char.ToUpper(value[0])}{value[1..].ToLower()}";

    
}
