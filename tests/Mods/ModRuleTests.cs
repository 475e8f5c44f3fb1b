/*
 * Tests the rules under the MODS page without opening it. KnownCommands.IsHidden is checked
 * against the installed mods, and Discovery.Unlisted is run over the ExtraCommands setting. The
 * regular expressions the mod pages read answers with are matched against sample lines.
 */
using System.Collections.Generic;
using Xunit;

namespace ClickableTerminal.Tests;

// The rules the MODS page and the other mods' pages rest on: which commands a group hides, the unlisted ones, and the
// formats of the answers the pages are read from.
public class ModRuleTests
{
    [Fact]
    public void AGroupHidesItsCommandsOnlyWhileItsModIsInstalled()
    {
        With.Start();
        Assert.True(KnownCommands.IsHidden("simulate"));
        Assert.False(KnownCommands.IsHidden("lobby"));
        // A second With.Start replaces the installed mods; LobbyControl and ScrapBank now hide
        // their commands, matched without regard to case.
        With.Start("LobbyControl", "ScrapBank");
        Assert.True(KnownCommands.IsHidden("Lobby"));
        Assert.True(KnownCommands.IsHidden("bank status"));
        Assert.False(KnownCommands.IsHidden("ship"));
    }

    [Fact]
    public void DiscoveryLeavesOutWhatIsKnownHiddenOrHalfWritten()
    {
        var game = With.Start();
        // Of these entries only Smells survives: Again is the same command in other case and
        // spacing, Sim names a hidden command, broken has no '=', and =empty has no label.
        Settings.ExtraCommands.Value = "Smells=view smells; Again=VIEW  SMELLS; Sim=simulate; broken; =empty";
        List<MenuEntry> found = Discovery.Unlisted(game.Terminal, new HashSet<string> { "moons" });
        // The one label found comes back upper-cased.
        Assert.Equal(new[] { "SMELLS" }, found.ConvertAll(entry => entry.Label));
    }

    [Fact]
    public void TheAnswerParsersReadTheirFormatsAndNothingElse()
    {
        Assert.Equal("Cash register", SellMyScrapPages.Item.Match("Cash register (x2) : $120").Groups[1].Value);
        // Item needs the count in brackets before the colon; this line lacks it.
        Assert.False(SellMyScrapPages.Item.IsMatch("Cash register: $120"));
        Assert.Equal("$106", SellMyScrapPages.Quota.Match("Quota fulfilled: $24 / $130 (Need: $106)").Groups[2].Value);
        Assert.True(SellMyScrapPages.Found.IsMatch("Found 1 item with a total value of $80"));
        Assert.Equal("Golden cup", ScrapBankPages.Numbered.Match("2. Golden cup  $80").Groups[2].Value);
        Assert.Equal("CANCEL", ScrapBankPages.Choice.Match("2 / CANCEL").Groups[2].Value);
        // Clean turns the bullet into a space and drops the trailing slash.
        Assert.Equal("Golden cup", ScrapBankPages.Clean("Golden\u2022cup /"));
        Assert.Equal("Amber", FieldSupport.Choice.Match("  2. Amber ").Groups[2].Value);
        Assert.True(LethalRpgPages.Upgrade.IsMatch("* Night vision    Lv 1 / 1"));
        // Upgrade needs more than one space before Lv, so the single-space line fails.
        Assert.False(LethalRpgPages.Upgrade.IsMatch("* Night vision Lv 1 / 1"));
        Assert.Equal("Dance", TooManyEmotesStore.Entry.Match("* Dance // $40").Groups[1].Value);
        Assert.Equal("4", SelectableInteriorsPage.Answer.Match("Forcing Interior Mineshaft (4) to be loaded").Groups[2].Value);
    }
}
