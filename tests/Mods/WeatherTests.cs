using Xunit;

namespace ClickableTerminal.Tests;

// J24: WeatherRegistry's forecast, as a page from its own word and as the moon's FORECAST window.
public class WeatherTests
{
    [Fact]
    public void TheForecastWindowGivesTomorrowsOddsAndTheScrapMultipliers()
    {
        var game = With.AtMenu("WeatherRegistry");
        StartOfRound.Instance.levels[2].currentWeather = LevelWeatherType.Eclipsed;
        game.Do("click MOONS");
        game.Do("click Vow");
        game.Do("click FORECAST");
        Play.Shows(game, "FORECAST: VOW");
        Play.Shows(game, "SCRAP AMOUNTx1.3");
        Play.Shows(game, "Clear 44.4%");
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
        Assert.Contains(game.Drawn(), text => text.text.Contains("<color=#6699FF>Rainy</color>"));
    }
}
