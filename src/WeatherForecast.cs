using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace ClickableTerminal;

/// <summary>What WeatherRegistry reports for one moon: today's weather and what the game's own dice give tomorrow.</summary>
internal static class WeatherForecast
{
	internal const string Guid = "mrov.WeatherRegistry";

	internal static bool Available => Chainloader.PluginInfos.ContainsKey(Guid);

	/// <summary>
	/// The forecast command's own answer, with the odds in per cent from WeatherRegistry's weights.
	/// False when WeatherRegistry is not installed, or it is not what was asked.
	/// </summary>
	internal static bool Claim(Terminal terminal, View view, string printed)
	{
		if (!Available) return false;
		// Takes the first line that is not empty once rich-text tags are stripped. Output that is
		// empty or only tags gives "", which fails the match below.
		string text = printed.Split('\n').Select(line => Tags.Replace(line, "").Trim()).FirstOrDefault(line => line.Length > 0) ?? "";
		Match match = Printed.Match(text);
		if (!match.Success) return false;
		string planet = match.Groups[1].Value.Trim();
		// Moon names are compared with leading digits, spaces, hyphens, underscores, slashes and
		// backslashes removed. For example, "8 Titan" becomes "Titan". The match is
		// case-sensitive. With no StartOfRound there is no level, so the command is not claimed.
		SelectableLevel level = StartOfRound.Instance != null ? StartOfRound.Instance.levels.FirstOrDefault(each => each != null && Alphanumeric.Replace(each.PlanetName, "") == planet) : null;
		if (level == null) return false;

		// The forecast is read when the view calls this builder, not at claim time.
		view.Builder = () => Page(terminal, level);
		return true;
	}

	/// <summary>The weather page for one moon.</summary>
	internal static MenuPage Page(Terminal terminal, SelectableLevel level)
	{
		MenuPage page = new() { Title = "FORECAST", HideHeads = true, Plain = true };
		page.Columns.Add(new Column());
		// Eight characters fit the widest percentage, "100.0%".
		page.Columns.Add(new Column { Chars = 8, AlignRight = true });
		Space(page);
		page.Entries.Add(new MenuEntry { Label = MoonsPage.NameOf(level), Big = true });

		if (!Read(level, out string now, out List<Chance> chances))
		{
			page.Entries.Add(new MenuEntry { Label = "WeatherRegistry did not give a forecast." });
			ResultPages.AddBack(page, terminal);
			return page;
		}

		page.Entries.Add(new MenuEntry { Label = "Weather now", Cells = [now] });
		Space(page);
		page.Entries.Add(new MenuEntry { Label = "TOMORROW", IsHeader = true });
		// Weathers with no weight are left out of TOMORROW. So are weathers this moon cannot roll;
		// those go to the "Never here" line instead.
		foreach (Chance each in chances.Where(each => each.Possible && each.Percent > 0))
			page.Entries.Add(new MenuEntry { Label = each.Name, Cells = [each.Percent.ToString("0.0") + "%"] });

		List<string> never = chances.Where(each => !each.Possible).Select(each => each.Name).ToList();
		if (never.Count > 0)
		{
			Space(page);
			page.Entries.Add(new MenuEntry { Label = "Never here: " + string.Join(", ", never), Dim = true });
		}

		ResultPages.AddBack(page, terminal);
		return page;
	}

	/// <summary>The weather box on the moon's own screen: what is on this moon now, and its odds for tomorrow.</summary>
	internal static void ShowWindow(SelectableLevel level)
	{
		string now = CurrentName(level);
		StringBuilder text = new();
		text.Append("<alpha=#99>WEATHER NOW<alpha=#FF><pos=55%>").Append(Tinted(now)).Append('\n');

		// The game's own words for this weather, from the mod that added it, and the bonuses its WeatherEffect or
		// EffectObject puts on the scrap.
		WeatherNotes.Note note = WeatherNotes.For(now);
		if (note != null)
		{
			text.Append("<alpha=#BB>").Append(note.Text);
			if (note.Mod != null && note.Mod != "the game") text.Append("\n<alpha=#77>From ").Append(note.Mod);
			text.Append("<alpha=#FF>\n");
		}
		// No multiplier lines are shown for clear weather, even if WeatherRegistry lists
		// multipliers for it.
		if (level.currentWeather != LevelWeatherType.None && Multipliers(now, out float amount, out float value))
		{
			text.Append("\n<alpha=#99>SCRAP AMOUNT<alpha=#FF><pos=55%>").Append(Times(amount));
			text.Append("\n<alpha=#99>SCRAP VALUE<alpha=#FF><pos=55%>").Append(Times(value)).Append('\n');
		}

		if (Available)
		{
			text.Append('\n');
			if (Read(level, out _, out List<Chance> chances))
			{
				text.Append("<alpha=#99>TOMORROW<alpha=#FF>\n");
				foreach (Chance each in chances.Where(each => each.Possible && each.Percent > 0))
					text.Append(Tinted(each.Name)).Append("<pos=55%><mspace=0.6em>")
						.Append(each.Percent.ToString("0.0").PadLeft(5)).Append("</mspace>%\n");

				List<string> never = chances.Where(each => !each.Possible).Select(each => Tinted(each.Name)).ToList();
				if (never.Count > 0) text.Append("\n<alpha=#99>NEVER HERE<alpha=#BB>\n").Append(string.Join(", ", never));
			}
			else text.Append("WeatherRegistry did not give a forecast.");
		}

		Window.Show(new Window { Title = (Available ? "FORECAST: " : "WEATHER: ") + MoonsPage.NameOf(level).ToUpperInvariant(), Text = text.ToString().TrimEnd() });
	}

	/// <summary>
	/// "0.##" drops trailing zeros: 2 gives "x2", 1.5 gives "x1.5", 1.25 gives "x1.25".
	/// </summary>
	private static string Times(float by) => "x" + by.ToString("0.##");

	/// <summary>What the game's dice are weighted with on this moon, as WeatherRegistry says. False when it is not installed or its API has moved.</summary>
	private static bool Read(SelectableLevel level, out string now, out List<Chance> chances)
	{
		now = null;
		chances = [];
		try
		{
			BindingFlags all = AccessTools.all;
			Type weatherManager = Reflect.Find("WeatherRegistry.WeatherManager");
			Type weightsManager = Reflect.Find("WeatherRegistry.Managers.WeightsManager");
			Type weightType = Reflect.Find("WeatherRegistry.Enums.WeatherWeightType");
			if (weatherManager == null || weightsManager == null || weightType == null) return false;

			object current = weatherManager.GetMethod("GetCurrentWeather", all, null, [typeof(SelectableLevel)], null)?.Invoke(null, [level]);
			// Falls back to the vanilla enum name when GetCurrentWeather is missing, returns null,
			// or has no string Name.
			now = current?.GetType().GetProperty("Name", all)?.GetValue(current) as string ?? level.currentWeather.ToString();

			IList possible = weightsManager.GetMethod("GetPlanetPossibleWeathers", all)?.Invoke(null, [level]) as IList;
			MethodInfo allTypes = weightsManager.GetMethod("GetWeatherWeightsAllTypes", all);
			IEnumerable weathers = weatherManager.GetMethod("GetWeathers", all)?.Invoke(null, null) as IEnumerable;
			// A null possible list is allowed: every weather then counts as possible. The weights
			// method and the weather list are required.
			if (allTypes == null || weathers == null) return false;

			// This relies on WeatherWeightType's values 0, 1 and 2 being Initial, Level and
			// Current.
			object initialType = Enum.ToObject(weightType, 0), levelType = Enum.ToObject(weightType, 1), currentType = Enum.ToObject(weightType, 2);
			List<(object Weather, int Weight, bool Possible)> weighted = [];
			int total = 0;
			foreach (object entry in weathers)
			{
				// The dice read Initial, then Level, then Current.
				if (allTypes.Invoke(null, [level, entry]) is not IDictionary weights) continue;
				// A missing key counts as 0. A weight boxed as anything but int throws on the
				// cast, and the catch below turns that into false.
				int initialWeight = weights.Contains(initialType) ? (int)weights[initialType] : 0, levelWeight = weights.Contains(levelType) ? (int)weights[levelType] : 0, currentWeight = weights.Contains(currentType) ? (int)weights[currentType] : 0;
				// The first non-zero weight of Current, Level and Initial wins, so zero means
				// unset. For example, Current 0, Level 40, Initial 100 gives 40.
				int weight = currentWeight != 0 ? currentWeight : levelWeight != 0 ? levelWeight : initialWeight;
				// Only the weathers this moon can have are rolled, so only theirs make up the whole.
				object vanilla = entry.GetType().GetProperty("VanillaWeatherType", all)?.GetValue(entry);
				// When either the possible list or the weather's VanillaWeatherType is unknown,
				// the weather is counted as possible.
				bool can = possible == null || vanilla == null || possible.Contains(vanilla);
				// Only possible weathers make up the total. Possible weights 30 and 10 give 75.0%
				// and 25.0%. An impossible weight of 50 would get 125% against that total, but it
				// is only listed by name.
				if (can) total += weight;
				weighted.Add((entry, weight, can));
			}
			// Returns false when no possible weather has weight, which also avoids dividing by
			// zero.
			if (total <= 0) return false;

			// Highest weight first. OrderByDescending is stable, so ties keep WeatherRegistry's
			// order.
			foreach ((object weather, int weight, bool can) in weighted.OrderByDescending(each => each.Weight))
			{
				Type type = weather.GetType();
				chances.Add(new Chance
				{
					Name = type.GetProperty("Name", all)?.GetValue(weather) as string ?? "?",
					Percent = weight * 100f / total,
					Possible = can,
				});
			}
			return true;
		}
		catch (Exception error)
		{
			// Reflection wraps a thrown exception in TargetInvocationException, so the inner
			// message is the one that tells what failed.
			Plugin.WarnOnce("WeatherRegistry forecast could not be read: " + (error.InnerException ?? error).Message);
			return false;
		}
	}

	/// <summary>The colour WeatherRegistry gives the named weather, read once a few seconds after WeatherRegistry is up; null when it has none.</summary>
	private static Dictionary<string, Color> colours;
	/// <summary>
	/// Starting at -100 lets the first call read at once.
	/// </summary>
	private static float coloursTried = -100;

	internal static Color? ColorOf(string name)
	{
		if (!Available) return null;
		// Retries at most once every 5 seconds until a read yields a colour. After that the
		// dictionary is kept and never read again. An empty read leaves it null.
		if (colours == null && Time.unscaledTime - coloursTried > 5)
		{
			coloursTried = Time.unscaledTime;
			Dictionary<string, Color> read = [];
			try
			{
				foreach (object weather in Weathers())
				{
					object value = weather.GetType().GetProperty("Color", AccessTools.all)?.GetValue(weather);
					// Keys go through WeatherNotes.Key, the same as the lookup below. A later
					// weather with the same key overwrites an earlier one.
					if (value is Color colour) read[WeatherNotes.Key(NameOf(weather))] = colour;
				}
			}
			catch (Exception error) { Plugin.WarnOnce("WeatherRegistry's weather colours could not be read: " + (error.InnerException ?? error).Message); }
			if (read.Count > 0) colours = read;
		}
		return colours != null && colours.TryGetValue(WeatherNotes.Key(name), out Color known) ? known : null;
	}

	/// <summary>Today's weather on this moon as the player's rules say it (WeatherManager.GetCurrentWeather); the vanilla one when that fails.</summary>
	internal static string CurrentName(SelectableLevel level)
	{
		if (Available)
		{
			try
			{
				object weather = Reflect.Find("WeatherRegistry.WeatherManager")?.GetMethod("GetCurrentWeather", AccessTools.all, null, [typeof(SelectableLevel)], null)?.Invoke(null, [level]);
				string name = weather != null ? NameOf(weather) : null;
				// An empty name falls through to the vanilla weather.
				if (!string.IsNullOrEmpty(name)) return name;
			}
			catch (Exception error) { Plugin.WarnOnce("WeatherRegistry could not tell the weather on a moon: " + (error.InnerException ?? error).Message); }
		}
		return level.currentWeather.ToString();
	}

	/// <summary>The amount and value multipliers a weather's WeatherEffect or EffectObject puts on the scrap; false when there are none or they cannot be read.</summary>
	internal static bool Multipliers(string name, out float amount, out float value)
	{
		// Both start at 1, so a failure leaves neutral multipliers.
		amount = value = 1;
		if (!Available) return false;
		try
		{
			string key = WeatherNotes.Key(name);
			object weather = Weathers().FirstOrDefault(each => WeatherNotes.Key(NameOf(each)) == key);
			if (weather == null) return false;
			BindingFlags all = AccessTools.all;
			// A property that is not a float throws on the cast and gives false.
			amount = (float?)weather.GetType().GetProperty("ScrapAmountMultiplier", all)?.GetValue(weather) ?? 1;
			value = (float?)weather.GetType().GetProperty("ScrapValueMultiplier", all)?.GetValue(weather) ?? 1;
			return true;
		}
		catch (Exception error)
		{
			Plugin.WarnOnce("WeatherRegistry's numbers for a weather could not be read: " + (error.InnerException ?? error).Message);
			return false;
		}
	}

	private static IEnumerable<object> Weathers() =>
		Reflect.Find("WeatherRegistry.WeatherManager")?.GetMethod("GetWeathers", AccessTools.all)?.Invoke(null, null) is IEnumerable each ? each.Cast<object>().ToList() : [];
	private static string NameOf(object weather) => weather.GetType().GetProperty("Name", AccessTools.all)?.GetValue(weather) as string;

	private static void Space(MenuPage page) => page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });

	private static readonly Regex Printed = new(@"^Forecasting weather for (.+)$", RegexOptions.Compiled);
	private static readonly Regex Tags = new("<[^>]+>", RegexOptions.Compiled);
	private static readonly Regex Alphanumeric = new("^[0-9]+|[-_/\\\\ ]", RegexOptions.Compiled);

	/// <summary>The weather's name in its colour, with no weather shown as Clear.</summary>
	internal static string Tinted(string weather) => Tint.Weather(weather == "None" ? "Clear" : weather, weather);

	private class Chance
	{
		internal string Name;
		internal float Percent;
		internal bool Possible;
	}
}
