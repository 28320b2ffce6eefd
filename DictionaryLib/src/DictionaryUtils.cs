/*
 * Builds new empty dictionaries and records each request in shared static counters: one running
 * total, plus a tally per module name.
 */
using System.Collections.Generic;

namespace DictionaryLib
{
    public class DictionaryUtils
    {
        public static int count = 0;
        public static Dictionary<string, int> countDict = new Dictionary<string, int>();

        public static Dictionary<U, V> GetDictionary<U, V>(string moduleName)
        {
            count++;
			// The first call for a name stores 1 and later calls add 1, so three calls with "A"
			// leave countDict["A"] at 3.
			if(!countDict.ContainsKey(moduleName))
			{
				countDict.Add(moduleName, 1);
			}
			else
			{
				countDict[moduleName] = countDict[moduleName] + 1;
			}
            return new Dictionary<U, V>();
        }

        public static Dictionary<U, V> GetDictionary<U, V>(int capacity, string moduleName)
        {
            count++;
			if(!countDict.ContainsKey(moduleName))
			{
				countDict.Add(moduleName, 1);
			}
			else
			{
				countDict[moduleName] = countDict[moduleName] + 1;
			}
            return new Dictionary<U, V>(capacity);
        }

        public static Dictionary<U, V> GetDictionary<U, V>(IEqualityComparer<U> comparer)
        {
            // This overload raises only the total, so count can exceed the sum of the per-module
            // tallies.
            count++;
            return new Dictionary<U, V>(comparer);
        }
    }
}
