/*
 * Checks two mods' pages. LethalRPG's body upgrades are bought a level per click and refunded from
 * a second list. TooManyEmotes' store is shown as the EMOTES page, where a bought emote loses its
 * price.
 */
using Xunit;

namespace ClickableTerminal.Tests;

// J30 and J31: LethalRPG's lists with a button a level and its refund; TooManyEmotes' store as the EMOTES page.
public class ModPagesTests
{
    [Fact]
    public void AnUpgradesButtonBuysALevelAndRefundGivesThePointsBack()
    {
        var game = With.AtMenu("LethalRPG");
        game.Do("click MODS");
        game.Do("click LETHAL RPG");
        game.Do("click BODY UPGRADES");
        game.Do("click Stamina #3");
        Play.Shows(game, "Bought Stamina Lv 1.");
        // One level costs a point here: 5 after the purchase, 6 again after the refund.
        Play.Shows(game, "(points: 5)");
        game.Do("click X");
        game.Do("click REFUND");
        Play.Shows(game, "A refund takes back 1 levels");
        game.Do("click REFUND #3");
        Play.Shows(game, "Refunded. Points to spend: 6.");
    }

    [Fact]
    public void TheEmoteStoreIsAPageWhereBoughtOnesAreOwned()
    {
        var game = With.AtMenu("TooManyEmotes");
        game.Do("click MODS");
        Play.Shows(game, "To buy emotes.");
        game.Do("click EMOTES");
        Play.Shows(game, "> EMOTES");
        game.Do("click Dance");
        // 60 starting credits less the $40 Dance leaves 20.
        Assert.Equal(20, game.Terminal.groupCredits);
        Play.Shows(game, "Bought Dance.");
        // An owned emote is listed without its price.
        Play.Hides(game, "$40");
    }
}
