/*
 * Checks SellMyScrap's and Scrap Bank's menus from the MODS page and from typed commands. The
 * tests cover selling one kind or all scrap, the quota figures asked before a sale, paged scrap
 * lists, the refusal away from the company, and storing scrap in the bank. LandedAtTheCompany
 * prepares the landing that sales need.
 */
using Xunit;

namespace ClickableTerminal.Tests;

// J27 and J28: SellMyScrap's and Scrap Bank's menus, the pages they sell or store from, and their answers as pages.
public class SellingTests
{
    /// <summary>
    /// Routes to the company, confirms, and lands with two LAND clicks, as the selling tests
    /// require.
    /// </summary>
    private static Host.Game LandedAtTheCompany(params string[] mods)
    {
        var game = With.AtMenu(mods);
        game.Do("route company");
        game.Do("confirm");
        game.Do("click MENU");
        game.Do("click LAND");
        game.Do("click LAND");
        return game;
    }

    [Fact]
    public void SellItemSellsEveryPieceOfAKindAndReportsIt()
    {
        var game = LandedAtTheCompany("SellMyScrap");
        game.Do("click MODS");
        game.Do("click SELL MY SCRAP");
        game.Do("click SELL ITEM");
        game.Do("click Golden cup");
        Play.Shows(game, "Selling Golden cup x1  ($80)");
        // 60 starting credits plus 24 for the one cup shown at $80.
        Assert.Equal(60 + 24, game.Terminal.groupCredits);
    }

    [Fact]
    public void ASaleIsAskedWithItsFiguresAndTheScrapIsListedAsAPage()
    {
        var game = LandedAtTheCompany("SellMyScrap");
        game.Do("click MODS");
        game.Do("click SELL MY SCRAP");
        game.Do("click SELL ALL");
        // SELL ALL asks first, showing how much of the $130 quota is met and still needed.
        Play.Shows(game, "Quota fulfilled: $0 / $130 (Need: $130)");
        game.Do("click CONFIRM");
        // The confirmed sale adds 76 to the 60 credits.
        Assert.Equal(60 + 76, game.Terminal.groupCredits);
        game.Do("click MENU");
        game.Do("view scrap");
        Play.Shows(game, "> SCRAP ON THE SHIP");
        // The sale emptied the ship, so view scrap, shown as a page, reports nothing.
        Play.Shows(game, "0 items worth $0");
    }

    [Fact]
    public void AllScrapIsShownInPages()
    {
        var game = With.AtMenu("SellMyScrap");
        game.Do("click MODS");
        game.Do("click SELL MY SCRAP");
        game.Do("click VIEW ALL SCRAP");
        // The full list of scrap runs over two pages, and Large axle is on the second.
        Play.Shows(game, "(Page 1 / 2)");
        game.Do("click NEXT");
        Play.Shows(game, "(Page 2 / 2)");
        Play.Shows(game, "Large axle");
    }

    [Fact]
    public void SellingAwayFromTheCompanyIsRefused()
    {
        var game = With.AtMenu("SellMyScrap");
        game.Do("click MODS");
        game.Do("click SELL MY SCRAP");
        game.Do("click SELL ITEM");
        game.Do("click Golden cup");
        // Without the landing steps, the same click is refused.
        Play.Shows(game, "You must be landed at The Company building");
    }

    [Fact]
    public void ScrapBankStoresAnItemPickedAndReportsIt()
    {
        var game = With.AtMenu("ScrapBank");
        game.Do("click MODS");
        game.Do("click SCRAP BANK");
        game.Do("click STORE BY ITEM");
        game.Do("click Golden cup");
        Play.Shows(game, "Stored Golden cup for $80.");
        game.Do("click X");
        game.Do("click BACK");
        game.Do("click BALANCE");
        // The bank's balance shows the $80 the cup was stored for.
        Play.Shows(game, "Scrap money: $80");
    }

    [Fact]
    public void ScrapBanksScreensArePagesWithTheirNumberedChoices()
    {
        var game = With.AtMenu("ScrapBank");
        // Typed scrap opens a page whose numbered choices are clickable rows: Large axle stores 1
        // item for $45, and scrap all with CONFIRM stores 4 items for $210.
        game.Do("scrap");
        Play.Shows(game, "STORE SCRAP");
        game.Do("click Large axle");
        Play.Shows(game, "Stored 1 items for $45.");
        game.Do("click MENU");
        game.Do("scrap all");
        game.Do("click CONFIRM");
        Play.Shows(game, "Stored 4 items for $210.");
    }
}
