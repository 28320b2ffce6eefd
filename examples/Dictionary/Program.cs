// Makes a few dictionaries through the three overloads and prints the counts.
using System;
using System.Collections.Generic;
using DictionaryLib;

var items = DictionaryUtils.GetDictionary<int, string>("Bag");
var skills = DictionaryUtils.GetDictionary<int, float>(16, "Skill");
var moreItems = DictionaryUtils.GetDictionary<string, int>("Bag");
var names = DictionaryUtils.GetDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

Console.WriteLine("count = " + DictionaryUtils.count);
foreach (KeyValuePair<string, int> module in DictionaryUtils.countDict)
{
    Console.WriteLine("countDict[" + module.Key + "] = " + module.Value);
}
