/*
 * Each test builds its own small input and checks exact results. HelpParser turns help text into
 * MenuEntry items, PageState keeps one column's sort state and applies it, Window.Tidy rewrites a
 * text for a window, and Steering picks the next RectTransform target from a point and a
 * direction.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ClickableTerminal.Tests;

// The rules the menus rest on: help pages read into entries, sorting, window text, the pad's steering between zones.
public class MenuRuleTests
{
    [Fact]
    public void HelpParserReadsCommandsTheirDescriptionsAndArguments()
    {
        // There are four lines starting with '>', but only three entries are expected: the bare
        // ">[ANY]" line gives none, while the colour tags around TRANSMIT are dropped.
        List<MenuEntry> entries = HelpParser.Parse("OTHER COMMANDS:\n\n>VIEW MONITOR\nTo toggle on AND off\nthe main monitor's map cam\n\n"
            + "><color=#fff>TRANSMIT [message]</color>\nTo transmit a message\n\n>[ANY]\nNothing\n\n>SCAN / SCANNER:\nTo scan\n");
        // Labels come out in upper case, the bracketed argument too, and "SCAN / SCANNER:" keeps
        // only the first name without its colon.
        Assert.Equal(new[] { "VIEW MONITOR", "TRANSMIT [MESSAGE]", "SCAN" }, entries.ConvertAll(entry => entry.Label));
        Assert.Equal("view monitor", entries[0].Command);
        // A description split over two lines is joined with a single space.
        Assert.Equal("To toggle on AND off the main monitor's map cam", entries[0].Description);
        // An entry that takes an argument has no Command; instead its Prefill is the word and a
        // trailing space, for the player to finish.
        Assert.Null(entries[1].Command);
        Assert.Equal("transmit ", entries[1].Prefill);
        Assert.Equal("scan", entries[2].Command);
    }

    [Fact]
    public void SortingAColumnGoesUpThenDownThenOff()
    {
        var state = new PageState();
        // The labels follow their keys (2, 1, 3), so the unsorted order spells "bac".
        var rows = new List<MenuEntry> { new() { Label = "b", Keys = new System.IComparable[] { 2 } }, new() { Label = "a", Keys = new System.IComparable[] { 1 } }, new() { Label = "c", Keys = new System.IComparable[] { 3 } } };
        state.SortBy(0);
        Assert.Equal("abc", string.Concat(state.Sorted(rows).ConvertAll(row => row.Label)));
        // While ascending, the header gets " ^"; the descending header is not checked.
        Assert.Equal("VALUE ^", state.HeaderFor("VALUE", 0));
        state.SortBy(0);
        Assert.Equal("cba", string.Concat(state.Sorted(rows).ConvertAll(row => row.Label)));
        state.SortBy(0);
        // The third SortBy turns sorting off: the rows return in the order given and the header
        // loses its marker.
        Assert.Equal("bac", string.Concat(state.Sorted(rows).ConvertAll(row => row.Label)));
        Assert.Equal("VALUE", state.HeaderFor("VALUE", 0));
    }

    [Fact]
    public void WindowTextLosesItsRulesAndHeadingAndBrightensLabels()
    {
        // The leading blank lines, the heading matching the title regardless of case and the
        // dashed rule all go, four newlines shrink to one blank line, and "SIGURD'S NOTE:" is
        // raised to #FF between #BB text.
        string tidy = Window.Tidy("\n\nBRACKEN\n-----------\nSIGURD'S NOTE: run.\n\n\n\nIt hides.", "Bracken");
        Assert.Equal("<alpha=#BB><alpha=#FF>SIGURD'S NOTE:<alpha=#BB> run.\n\nIt hides.", tidy);
    }

    [Fact]
    public void ThePadStepsWithinAZoneThenIntoTheNextAndBackToWhereItWas()
    {
        // List boxes sit at x 0 and y 100, 70, 40 (indices 0 to 2); panel boxes sit at x 200 and y
        // 100, 40 (indices 3 and 4), in the order added.
        var frame = new GameObject("Frame", typeof(RectTransform)).GetComponent<RectTransform>();
        var steering = new Steering();
        RectTransform Box(float x, float y)
        {
            var box = new GameObject("Box", typeof(RectTransform)).GetComponent<RectTransform>();
            box.SetParent(frame, false);
            box.sizeDelta = new Vector2(80, 20);
            box.anchoredPosition = new Vector2(x, y);
            return box;
        }
        steering.Add(frame, Box(0, 100), Zone.List);
        steering.Add(frame, Box(0, 70), Zone.List);
        steering.Add(frame, Box(0, 40), Zone.List);
        steering.Add(frame, Box(200, 100), Zone.Panel);
        steering.Add(frame, Box(200, 40), Zone.Panel);

        // From box 0, stepping down gives the nearest box below, 1 at y 70, not 2.
        int second = steering.Step(steering.Targets[0].Point, Vector2.down, 5);
        Assert.Equal(1, second);
        // Remember(1) is what makes the step left below return to box 1. The panel boxes sit at y
        // 100 and 40, level with list boxes 0 and 2, so height alone would not pick 1.
        steering.Remember(second);
        int panel = steering.Step(steering.Targets[second].Point, Vector2.right, 5);
        Assert.Equal(Zone.Panel, steering.Targets[panel].Zone);
        Assert.Equal(1, steering.Step(steering.Targets[panel].Point, Vector2.left, 5));
        // Nothing lies below the last list box, so Step gives -1 rather than wrapping.
        Assert.Equal(-1, steering.Step(steering.Targets[2].Point, Vector2.down, 5));
    }
}
