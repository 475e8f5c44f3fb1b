/*
 * Checks Contracted's output in three places: a contract on the moons page and in its window, the
 * typed contracts command shown as a page, and Field Support's questions asked with buttons. The
 * last ends in a cut order that is reported back.
 */
using Xunit;

namespace ClickableTerminal.Tests;

// J23: Contracted's contracts on the moons page, its `contracts` answer as a page, and Field Support's window.
public class ContractedTests
{
    [Fact]
    public void AMoonsContractShowsInItsColumnAndWindow()
    {
        var game = With.AtMenu("Contracted");
        game.Do("click MOONS");
        // DEFUSE shows on the moons page itself, before any moon is opened.
        Play.Shows(game, "DEFUSE");
        game.Do("click Assurance");
        game.Do("click CONTRACT #3");
        Play.Shows(game, "CONTRACT: BOUNTY CONTRACT - ASSURANCE");
        Play.Shows(game, "Kill the marked creature and bring back proof.");
    }

    [Fact]
    public void TheContractsAnswerIsShownAsThePageOfContracts()
    {
        var game = With.AtMenu("Contracted");
        game.Do("contracts");
        Play.Shows(game, "> CONTRACTS");
        Play.Shows(game, "Bounty");
    }

    [Fact]
    public void FieldSupportAsksWithButtonsAndReportsTheCutOrder()
    {
        var game = With.AtMenu("Contracted");
        game.Do("click MODS");
        game.Do("click CONTRACTED");
        game.Do("click FIELD SUPPORT");
        game.Do("click START");
        game.Do("click Amber");
        game.Do("click Four");
        // The cut order is shown once Amber and Four are picked, and SUBMIT turns the same order
        // into a report.
        Play.Shows(game, "Cut order 2-3-4-1, code 2341");
        game.Do("click SUBMIT");
        Play.Shows(game, "Reported: Cut order 2-3-4-1");
    }
}
