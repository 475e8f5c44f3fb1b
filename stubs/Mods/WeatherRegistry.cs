// Stand-in for WeatherRegistry (mrov): the game's weathers with their colours, scrap multipliers and weights, what each
// moon may roll (its randomWeathers), and a `forecast <moon>` word answering with tomorrow's odds.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using StandIns;
using UnityEngine;
using WeatherRegistry.Enums;
using WeatherRegistry.Managers;

namespace WeatherRegistry
{
    [BepInPlugin("mrov.WeatherRegistry", "WeatherRegistry", "0.7.0")]
    public class WeatherRegistryPlugin : BaseUnityPlugin
    {
        private void Awake() => Words.OnTerminal(this, terminal => Words.Add(terminal, "forecast", typed =>
        {
            string asked = Words.Rest(typed).ToLowerInvariant();
            SelectableLevel level = StartOfRound.Instance.levels.FirstOrDefault(each => asked.Length > 0 && each.PlanetName.ToLowerInvariant().Contains(asked));
            if (level == null) return "No moon called " + asked + ".";
            List<LevelWeatherType> possible = WeightsManager.GetPlanetPossibleWeathers(level);
            List<Weather> rolled = WeatherManager.GetWeathers().Where(weather => possible.Contains(weather.VanillaWeatherType)).ToList();
            int total = rolled.Sum(weather => Weight(level, weather));
            return "Forecasting weather for " + level.PlanetName.Substring(level.PlanetName.IndexOf(' ') + 1) + "\n\n" + string.Join("\n",
                rolled.Select(weather => "* " + weather.Name + "  " + (Weight(level, weather) * 100 / total) + "%"));
        }));

        // The weight the dice read for a weather: the first that is set of after today's weather, the moon's and its own.
        private static int Weight(SelectableLevel level, Weather weather)
        {
            var weights = WeightsManager.GetWeatherWeightsAllTypes(level, weather);
            return new[] { WeatherWeightType.WeatherToWeather, WeatherWeightType.Level, WeatherWeightType.Default }.Select(type => weights[type]).FirstOrDefault(weight => weight != 0);
        }
    }

    public class Weather
    {
        public string Name { get; set; }
        public LevelWeatherType VanillaWeatherType { get; set; }
        public Color Color { get; set; }
        public float ScrapAmountMultiplier { get; set; } = 1;
        public float ScrapValueMultiplier { get; set; } = 1;
        internal int DefaultWeight;
    }

    public static class WeatherManager
    {
        private static readonly List<Weather> All = new List<Weather>
        {
            new Weather { Name = "None", VanillaWeatherType = LevelWeatherType.None, Color = Color.white, DefaultWeight = 100 },
            new Weather { Name = "DustClouds", VanillaWeatherType = LevelWeatherType.DustClouds, Color = new Color(0.8f, 0.7f, 0.5f), DefaultWeight = 20 },
            new Weather { Name = "Rainy", VanillaWeatherType = LevelWeatherType.Rainy, Color = new Color(0.4f, 0.6f, 1f), DefaultWeight = 50 },
            new Weather { Name = "Stormy", VanillaWeatherType = LevelWeatherType.Stormy, Color = new Color(1f, 0.9f, 0.2f), DefaultWeight = 30, ScrapValueMultiplier = 1.2f },
            new Weather { Name = "Foggy", VanillaWeatherType = LevelWeatherType.Foggy, Color = new Color(0.7f, 0.7f, 0.7f), DefaultWeight = 40 },
            new Weather { Name = "Flooded", VanillaWeatherType = LevelWeatherType.Flooded, Color = new Color(0.2f, 0.4f, 0.9f), DefaultWeight = 25, ScrapAmountMultiplier = 1.15f },
            new Weather { Name = "Eclipsed", VanillaWeatherType = LevelWeatherType.Eclipsed, Color = new Color(1f, 0.3f, 0.2f), DefaultWeight = 15, ScrapAmountMultiplier = 1.3f, ScrapValueMultiplier = 1.3f },
        };

        public static List<Weather> GetWeathers() => All;

        public static Weather GetCurrentWeather(SelectableLevel level) => All.First(weather => weather.VanillaWeatherType == level.currentWeather);
    }
}

namespace WeatherRegistry.Enums
{
    /// <summary>The weights the dice read, in their order: the weather's own, the moon's, and after today's weather.</summary>
    public enum WeatherWeightType { Default, Level, WeatherToWeather }
}

namespace WeatherRegistry.Managers
{
    public static class WeightsManager
    {
        public static List<LevelWeatherType> GetPlanetPossibleWeathers(SelectableLevel level) =>
            new[] { LevelWeatherType.None }.Concat(level.randomWeathers.Select(each => each.weatherType)).ToList();

        /// <summary>A weather's weights on a moon, the weather's own one even where the moon cannot have it: the dice roll only the possible ones.</summary>
        public static Dictionary<WeatherWeightType, int> GetWeatherWeightsAllTypes(SelectableLevel level, Weather weather) =>
            new Dictionary<WeatherWeightType, int>
            {
                [WeatherWeightType.Default] = weather.DefaultWeight,
                [WeatherWeightType.Level] = 0,
                [WeatherWeightType.WeatherToWeather] = weather.VanillaWeatherType == level.currentWeather ? weather.DefaultWeight / 2 : 0,
            };
    }
}
