/*
 * Checks DictionaryUtils' counters: each GetDictionary call, even one that throws, adds to the
 * overall count, and module-named calls also add to their module's count.
 */
using System;
using System.Collections.Generic;
using DictionaryLib;
using Xunit;

public class DictionaryTests
{
    [Fact]
    public void OverloadsCountOverallAndByModuleExceptTheComparerOne()
    {
        // The counter is static and outlives tests, so only its growth is asserted.
        int count = DictionaryUtils.count;

        DictionaryUtils.GetDictionary<int, string>("TestA");
        DictionaryUtils.GetDictionary<int, string>(8, "TestA");
        DictionaryUtils.GetDictionary<string, int>(StringComparer.Ordinal);
        Assert.Throws<ArgumentOutOfRangeException>(() => DictionaryUtils.GetDictionary<int, int>(-1, "TestB"));

        Assert.Equal(count + 4, DictionaryUtils.count);
        Assert.Equal(2, DictionaryUtils.countDict["TestA"]);
        Assert.Equal(1, DictionaryUtils.countDict["TestB"]);
    }
}
