using UnityEngine;

namespace ClickableTerminal;

/// <summary>Text in another mod's colour, while the ModColors setting is on; otherwise the text as it is.</summary>
internal static class Tint
{
    /// <summary>A weather's name, no weather being Clear, in WeatherRegistry's colour for it.</summary>
    internal static string Weather(LevelWeatherType weather) => WeatherForecast.Tinted(weather.ToString());

    /// <summary>The text in the colour of the weather named.</summary>
    internal static string Weather(string text, string weather)
    {
        // The setting is checked first, so no colour is looked up while it is off; a weather with
        // no colour also gives the plain text.
        Color? colour = Settings.ModColors.Value ? WeatherForecast.ColorOf(weather) : null;
        if (colour == null) return text;
        Color32 c = colour.Value;
        // Alpha is dropped. Red 1, green 0, blue 0 gives "#FF0000".
        return Mod(text, $"#{c.r:X2}{c.g:X2}{c.b:X2}");
    }

    /// <summary>The text in a mod's colour, written as #RRGGBB.</summary>
    internal static string Mod(string text, string colour) =>
        Settings.ModColors.Value && !string.IsNullOrEmpty(text) ? $"<color={colour}>{text}</color>" : text;
}
