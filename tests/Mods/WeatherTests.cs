using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ClickableTerminal.Tests;

// J24: WeatherRegistry's forecast, as a page from its own word and as the moon's FORECAST window.
public class WeatherTests
{
    [Fact]
    public void TheForecastWindowGivesTomorrowsOddsAndTheScrapMultipliers()
    {
        var game = With.AtMenu("WeatherRegistry");
        // Today's weather on this moon changes tomorrow's weights, as the odds below depend on it.
        StartOfRound.Instance.levels[2].currentWeather = LevelWeatherType.Stormy;
        game.Do("click MOONS");
        game.Do("click Vow");
        game.Do("click FORECAST");
        Play.Shows(game, "FORECAST: VOW");
        Play.Shows(game, "SCRAP VALUEx1.2");
        // Each weather's share is the weight the dice read: Stormy's after today's Stormy, 15 of 100 + 20 + 50 + 15 + 25,
        // the weights of the weathers Vow can have; Foggy's and Eclipsed's own weights are no part of the whole.
        Play.Shows(game, "Stormy  7.1%");
        string odds = TMPro.TMP_Text.Plain(Window.Open.Text).Split("TOMORROW")[1].Split("NEVER HERE")[0];
        // The shares between TOMORROW and NEVER HERE must add up to 100, give or take 0.2 for
        // rounding. InvariantCulture reads the '.' whatever the machine's culture.
        Assert.Equal(100, Regex.Matches(odds, @"([\d.]+)%").Sum(match => double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture)), 0.2);
        Play.Shows(game, "Foggy, Eclipsed");
    }

    [Fact]
    public void TheForecastWordsAnswerIsShownAsThePage()
    {
        var game = With.AtMenu("WeatherRegistry");
        game.Do("forecast vow");
        Play.Shows(game, "> FORECAST");
        Play.Shows(game, "Never here: Foggy, Eclipsed");
    }

    [Fact]
    public void WithModColorsAWeatherIsInWeatherRegistrysColour()
    {
        var game = With.AtMenu("WeatherRegistry");
        Settings.ModColors.Value = true;
        game.Do("click MOONS");
        // With ModColors on, the weather name is wrapped in WeatherRegistry's colour tag.
        Assert.Contains(game.Drawn(), text => text.text.Contains("<color=#6699FF>Rainy</color>"));
    }
}
