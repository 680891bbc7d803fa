/*
 * Drives PriorityManager's conflict handling and up/down moves on small rule collections, then
 * compares the resulting order written out as a string.
 */
using System.Collections.ObjectModel;
using ComPortConfigurator.Models;

namespace ComPortConfigurator.Tests;

// PriorityManager on a rule collection, as the main window uses it.
public class PriorityManagerTests
{
    /// <summary>
    /// Rules are named A, B, C… in argument order, so Rules(1, 2, 4) gives A1, B2, C4.
    /// </summary>
    private static ObservableCollection<Rule> Rules(params int[] priorities) =>
        new(priorities.Select((p, i) => new Rule { Rulename = ((char)('A' + i)).ToString(), Priority = p }));

    /// <summary>
    /// Sorted by priority, each entry being the name followed by the priority, as in "A1,N2,B3,C4".
    /// </summary>
    private static string Order(ObservableCollection<Rule> rules) =>
        string.Join(",", rules.OrderBy(r => r.Priority).Select(r => r.Rulename + r.Priority));

    [Fact]
    public void NewRule_AtATakenPriorityPushesTheOthersDownAndPastTheEndIsClamped()
    {
        var rules = Rules(1, 2, 3);
        var rule = new Rule { Rulename = "N", Priority = 2 };
        // Called before Add, as the main window does, so N keeps 2 while B and C move down.
        PriorityManager.HandlePriorityConflict(rules, rule);
        rules.Add(rule);
        Assert.Equal("A1,N2,B3,C4", Order(rules));

        var last = new Rule { Rulename = "L", Priority = 9 };
        PriorityManager.HandlePriorityConflict(rules, last);
        // With four rules, 9 is clamped to the next free place, 5.
        Assert.Equal(5, last.Priority);
    }

    [Fact]
    public void Edit_ClosesTheGapItLeaves()
    {
        var rules = Rules(1, 2, 3);
        rules[0].Priority = 3;
        // A moving from 1 to 3 leaves a gap, which B and C close by moving up to 1 and 2.
        PriorityManager.HandlePriorityConflict(rules, rules[0], isEdit: true, originalPriority: 1);
        Assert.Equal("B1,C2,A3", Order(rules));

        rules[0].Priority = 9;
        // With three rules, 9 is clamped back to 3, so the order stays the same.
        PriorityManager.HandlePriorityConflict(rules, rules[0], isEdit: true, originalPriority: 3);
        Assert.Equal("B1,C2,A3", Order(rules));
    }

    [Fact]
    public void UpAndDown_SwapWithTheNeighbourRefuseAtTheEndsAndMoveAcrossAGap()
    {
        var rules = Rules(1, 2, 4);
        Assert.True(PriorityManager.MovePriorityDown(rules, rules[0]));
        Assert.Equal("B1,A2,C4", Order(rules));
        Assert.True(PriorityManager.MovePriorityUp(rules, rules[0]));
        Assert.Equal("A1,B2,C4", Order(rules));

        // The first rule cannot move up and the last cannot move down; both calls return false and
        // change nothing.
        Assert.False(PriorityManager.MovePriorityUp(rules, rules[0]));
        Assert.False(PriorityManager.MovePriorityDown(rules, rules[2]));
        Assert.Equal("A1,B2,C4", Order(rules));

        // C moves into the gap at 3 instead of swapping with B.
        Assert.True(PriorityManager.MovePriorityUp(rules, rules[2]));
        Assert.Equal("A1,B2,C3", Order(rules));
        rules[2].Priority = 5;
        // B moves into the gap at 3 while C keeps 5.
        Assert.True(PriorityManager.MovePriorityDown(rules, rules[1]));
        Assert.Equal("A1,B3,C5", Order(rules));
    }
}
