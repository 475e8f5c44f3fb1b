/*
 * Builds the terminal's moons menu and the windows opened from it. Build gets its moon list from
 * Moons, filters it through the sort and filter flags kept in State, makes a row per moon with
 * Row, and hands the rows to AddRows for grouping; moons named in the selling setting and the
 * company moon go to a separate group at the top. Moons clears and refills the shared Mysteries
 * set on every call, so Build, the detail pane, RandomWindow and SettingsWindow all read the set
 * left by the latest call. A chosen route goes through Route, then Fly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClickableTerminal
{
	/// <summary>
	/// The moons page: every moon with its risk, weather and price, and a detail
	/// pane per moon to route there.
	/// </summary>
	internal static class MoonsPage
	{
		/// <summary>
		/// Holds the sort column and the filter flags; a flag beginning with Tag stands for one tag
		/// filter.
		/// </summary>
		static readonly PageState State = new PageState();
		/// <summary>
		/// Filled only by Moons, with hidden moons that are still listed as "???" rows.
		/// </summary>
		static readonly HashSet<SelectableLevel> Mysteries = new HashSet<SelectableLevel>();

		const string Affordable = "afford";
		const string ClearSky = "clear";
		const string Tag = "tag:";

		/// <summary>
		/// Set by a click on the pinned summary and read by the next Build, which picks the first
		/// company row and then clears the flag.
		/// </summary>
		static bool pickCompany;

		internal static MenuPage Build(Terminal terminal)
		{
			SelectableLevel[] levels = terminal.moonsCatalogueList;
			StartOfRound round = StartOfRound.Instance;
			if (levels == null || round == null)
				return null;

			Catalog catalog = Catalog.Read(terminal);
			MoonData data = MoonData.Read();
			List<string> tags = State.FlagsWith(Tag).ToList();
			// The SIMULATE button in a detail pane is offered only when the terminal knows a
			// "simulate" keyword.
			bool simulate = HasKeyword(terminal, "simulate");

			List<KeyValuePair<SelectableLevel, MenuEntry>> rows = new List<KeyValuePair<SelectableLevel, MenuEntry>>();
			Dictionary<MenuEntry, SelectableLevel> levelOf = new Dictionary<MenuEntry, SelectableLevel>();
			List<SelectableLevel> company = new List<SelectableLevel>();
			List<SelectableLevel> moons = Moons(terminal, catalog, data);

			// The order of these checks matters: selling moons go to the company group whatever
			// filters are on, and mystery moons are tested before any filter because their real
			// values must stay hidden.
			foreach (SelectableLevel level in moons)
			{
				Target target = catalog.Routes[level];

				if (Sells(level, data))
					company.Add(level);
				else if (Mysteries.Contains(level))
				{
					// A mystery row is shown only when no filter is on, since a filter could not
					// be checked against its hidden values.
					if (!State.Has(Affordable) && !State.Has(ClearSky) && tags.Count == 0)
					{
						MenuEntry mystery = MysteryRow();
						levelOf[mystery] = level;
						rows.Add(new KeyValuePair<SelectableLevel, MenuEntry>(level, mystery));
					}
				}
				else if (State.Has(Affordable) && target.Price > terminal.groupCredits)
					continue;
				else if (State.Has(ClearSky) && level.currentWeather != LevelWeatherType.None)
					continue;
				else if (tags.Count > 0 && (!data.Tags.TryGetValue(level, out HashSet<string> have) || !tags.All(have.Contains)))
					continue;
				else
				{
					MenuEntry entry = Row(terminal, catalog, data, level, target, NameOf(level), simulate);
					levelOf[entry] = level;
					rows.Add(new KeyValuePair<SelectableLevel, MenuEntry>(level, entry));
				}
			}

			// Only an empty moon list yields no page; when filters remove every row, the page is
			// still built with no moon rows.
			if (moons.Count == 0)
				return null;

			Action redraw = () => Navigator.Rebuild(terminal);

			MenuPage page = new MenuPage
			{
				Title = "MOONS",
				Subtitle = round.currentLevel != null ? "Orbiting " + NameOf(round.currentLevel) : null,
				SelectRows = true,
				Scale = 0.7f,
				ScaleMin = 0.6f,
				ScaleMax = 0.8f,
				DetailFor = entry => levelOf.TryGetValue(entry, out SelectableLevel level)
					? (Mysteries.Contains(level) ? MysteryDetail() : Detail(terminal, catalog, data, level, simulate))
					: null,
				SortBy = column => { State.SortBy(column); redraw(); }
			};

			// The column index given to HeaderFor matches the position in the Keys arrays that Row
			// builds. PRICE uses Columns.Count, so it is 3 without the CONTRACT column and 4 with
			// it, the same as route.Price's place in Keys.
			page.Columns.Add(new Column { Header = State.HeaderFor("NAME", 0) });
			page.Columns.Add(new Column { Header = State.HeaderFor("RISK", 1), Chars = 6, MaxChars = 9 });
			page.Columns.Add(new Column { Header = State.HeaderFor("WEATHER", 2), Chars = 9 });
			if (Contracts.Available)
				page.Columns.Add(new Column { Header = State.HeaderFor("CONTRACT", 3), Chars = 9, MaxChars = 12 });
			page.Columns.Add(new Column { Header = State.HeaderFor("PRICE", page.Columns.Count), Chars = 7, AlignRight = true });

			// For example, two tags plus CAN AFFORD make 3, and the button reads "SETTINGS (3)".
			int filters = tags.Count + (State.Has(Affordable) ? 1 : 0) + (State.Has(ClearSky) ? 1 : 0);
			if (Settings.RandomMoon.Value)
				page.Corners.Add(new ToolButton { Label = "RANDOM", Click = () => RandomWindow(terminal) });
			page.Corners.Add(new ToolButton
			{
				Label = filters > 0 ? string.Format("SETTINGS ({0})", filters) : "SETTINGS",
				Active = filters > 0,
				Click = () => SettingsWindow(terminal)
			});

			// A companyBuyingRate of 0.3 reads "The Company is buying at 30%".
			page.Summary = string.Format("The Company is buying at {0}%", UnityEngine.Mathf.RoundToInt(round.companyBuyingRate * 100f));

			// Moons leaves out company levels, so the company moon is taken from the first route
			// IsCompany accepts and put at the head of the company group.
			SelectableLevel companyMoon = catalog.Routes
				.Where(pair => IsCompany(pair.Key, pair.Value))
				.Select(pair => pair.Key).FirstOrDefault();
			if (companyMoon != null)
				company.Insert(0, companyMoon);

			// AddRows runs before the company group is put at index 0, so the header check further
			// down sees only the headers AddRows made.
			MoonsPage.AddRows(page, rows, data);

			if (company.Count > 0)
			{
				List<MenuEntry> companyGroup = new List<MenuEntry> { new MenuEntry { Label = "COMPANY MOONS", IsHeader = true } };
				foreach (SelectableLevel level in company)
				{
					MenuEntry entry = Row(terminal, catalog, data, level, catalog.Routes[level], NameOf(level), simulate);
					levelOf[entry] = level;
					companyGroup.Add(entry);
				}
				if (companyMoon != null)
				{
					// Index 0 is the COMPANY MOONS header, so index 1 is the company moon's own
					// row.
					MenuEntry to = companyGroup[1];
					page.Pinned.Add(new MenuEntry
					{
						Label = page.Summary,
						Flat = true,
						Click = () => { pickCompany = true; Navigator.Rebuild(terminal); }
					});
					// The summary moves into a pinned entry; clicking it rebuilds the page with
					// pickCompany set so the company row comes up selected.
					page.Summary = null;
					if (pickCompany) { page.Pick = to; pickCompany = false; }
				}

				// A blank header separates the company group. A "MOONS" heading is added only when
				// AddRows made no named header, that is, when the moons form one flat list.
				companyGroup.Add(new MenuEntry { Label = "", IsHeader = true });
				if (!page.Entries.Any(entry => entry.IsHeader && entry.Label.Length > 0))
					companyGroup.Add(new MenuEntry { Label = "MOONS", IsHeader = true });

				page.Entries.InsertRange(0, companyGroup);
			}

			return page;
		}

		/// <summary>
		/// The rows, grouped by author with the rotation's moons first and the
		/// vanilla moons next, or as one sorted list when grouping is off or
		/// there would be only one group.
		/// </summary>
		static void AddRows(MenuPage page, List<KeyValuePair<SelectableLevel, MenuEntry>> rows, MoonData data)
		{
			// The rotation gets its own group only when it is on and the rows hold both drawn and
			// undrawn moons.
			bool apart = data.Rotating
				&& rows.Any(row => data.Drawn.Contains(row.Key))
				&& rows.Any(row => !data.Drawn.Contains(row.Key));

			// Group keys are ROTATION for drawn moons when apart, MOONS when author grouping is
			// off, else the author or VANILLA. ROTATION comes first, then VANILLA, then the rest
			// by name ignoring case.
			List<IGrouping<string, KeyValuePair<SelectableLevel, MenuEntry>>> groups = rows
				.GroupBy(row => apart && data.Drawn.Contains(row.Key)
					? "ROTATION"
					: !Settings.GroupMoonsByAuthor.Value ? "MOONS"
					: data.Authors.TryGetValue(row.Key, out string author) ? author : "VANILLA")
				.OrderBy(group => group.Key == "ROTATION" ? 0 : group.Key == "VANILLA" ? 1 : 2)
				.ThenBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
				.ToList();

			// This reads as (grouping off and not apart) or fewer than two groups; a single group
			// would only add one lone header, so the rows are sorted as one list.
			if (!Settings.GroupMoonsByAuthor.Value && !apart || groups.Count < 2)
			{
				page.Entries.AddRange(State.Sorted(rows.Select(row => row.Value).ToList()));
				return;
			}

			foreach (IGrouping<string, KeyValuePair<SelectableLevel, MenuEntry>> group in groups)
			{
				// Each group after the first gets a blank header above it as a spacer.
				if (page.Entries.Count > 0)
					page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
				page.Entries.Add(new MenuEntry { Label = group.Key, IsHeader = true });
				page.Entries.AddRange(State.Sorted(group.Select(row => row.Value).ToList()));
			}
		}

		/// <summary>Everything the moon page knows about one level, for its detail pane.</summary>
		static Detail Detail(Terminal terminal, Catalog catalog, MoonData data, SelectableLevel level, bool simulate)
		{
			Target route = catalog.Routes[level];
			// The current moon shows "You are here" and gets no route button.
			bool here = StartOfRound.Instance.currentLevel == level;

			Detail detail = new Detail { Texture = MoonPicture.For(level), Missing = level.videoReel == null ? "NO VIDEO" : null, Title = NameOf(level) };
			detail.Facts.Add(new Fact { Label = "Risk", Value = string.IsNullOrEmpty(level.riskLevel) ? "-" : level.riskLevel });
			detail.Facts.Add(new Fact { Label = "Weather", Value = Tint.Weather(level.currentWeather) });
			detail.Facts.Add(new Fact { Label = "Route cost", Value = here ? "You are here" : route.Price > 0 ? "$" + route.Price : "FREE" });

			// A locked moon shows a Locked status instead of a route button; the current moon gets
			// neither.
			if (data.Locked.Contains(level))
				detail.Facts.Add(new Fact { Label = "Status", Value = "Locked" });
			else if (!here)
				detail.Buttons.Add(new ToolButton
				{
					Label = route.Price > 0 ? string.Format("BUY ${0}", route.Price) : "ROUTE",
					Primary = true,
					Off = route.Price > terminal.groupCredits,
					Click = () => Route(terminal, level, route)
				});

			// INFO appears only when the catalogue has an info node for this route.
			TerminalNode information = catalog.InfoNode(route);
			if (information != null)
				detail.Buttons.Add(new ToolButton { Label = "INFO", Click = () => Window.ShowPage(terminal, NameOf(level).ToUpperInvariant(), information) });

			Contracts.Contract contract = Contracts.For(level);
			if (contract != null)
			{
				detail.Facts.Add(new Fact { Label = "Contract", Value = Contracts.Tinted(contract.Name) });
				detail.Buttons.Add(new ToolButton { Label = "CONTRACT", Click = () => Contracts.ShowWindow(level) });
			}

			// With a forecast available the button reads FORECAST; otherwise a WEATHER button is
			// added only when the moon has weather.
			if (WeatherForecast.Available || level.currentWeather != LevelWeatherType.None)
				detail.Buttons.Add(new ToolButton { Label = WeatherForecast.Available ? "FORECAST" : "WEATHER", Click = () => WeatherForecast.ShowWindow(level) });

			// The simulate command runs on each click, and MoonText.Simulation lays out its chance
			// lines in a column.
			if (simulate)
			{
				string planet = NameOf(level);
				detail.Buttons.Add(new ToolButton
				{
					Label = "SIMULATE",
					Click = () => Window.Show(new Window
					{
						Title = "SIMULATE: " + planet.ToUpperInvariant(),
						Text = MoonText.Simulation(Commands.Ask(terminal, "simulate " + planet), planet)
					})
				});
			}

			return detail;
		}

		/// <summary>Confirms the orbital cost before starting a moon route.</summary>
		static void Route(Terminal terminal, SelectableLevel level, Target route)
		{
			// Free routes start without a confirmation window.
			if (route.Price <= 0)
			{
				Fly(terminal, level, route);
				return;
			}

			// With a price of 60 and 100 credits, the window shows $60 and "Credits after $40".
			string planet = NameOf(level);
			Window.Show(new Window
			{
				Title = "BUY " + planet.ToUpperInvariant() + "?",
				Text = string.Format("Route to {0}<pos=65%>${1}\nCredits after<pos=65%>${2}", planet, route.Price, terminal.groupCredits - route.Price),
				Buttons = { new ToolButton { Label = "BUY", Click = () => Fly(terminal, level, route) }, new ToolButton { Label = "CANCEL", Click = Window.Close } }
			});
		}

		/// <summary>Starts the route, confirming it first when it has a confirmation node.</summary>
		internal static void Fly(Terminal terminal, SelectableLevel level, Target route)
		{
			// Without a confirmation node the route command is submitted as typed; otherwise the
			// node is acted on, the page is rebuilt so markers and credits refresh, and the
			// returned status text is shown.
			if (route.Confirm == null)
				Commands.Submit(terminal, route.Command);
			else
			{
				string status = Commands.Act(terminal, route.Confirm, 1);
				Navigator.Rebuild(terminal);
				Window.Show(new Window { Title = "ROUTE: " + NameOf(level).ToUpperInvariant(), Text = status });
			}
		}

		static bool IsCompany(SelectableLevel level, Target route)
		{
			// A level counts as the company moon by its route noun or by its scene name.
			return route.Noun == "company" || level.sceneName == "CompanyBuilding";
		}

		static bool Sells(SelectableLevel level, MoonData data)
		{
			// Both the moon's name and each comma-separated entry of the setting pass through
			// Commands.Normalize before being compared.
			string name = Commands.Normalize(NameOf(level));
			return Settings.SellingMoons.Value.Split(',').Any(entry => Commands.Normalize(entry) == name);
		}

		static List<SelectableLevel> Moons(Terminal terminal, Catalog catalog, MoonData data)
		{
			SelectableLevel[] catalogue = terminal.moonsCatalogueList;
			// The levels the terminal's catalogue lists; when data.LevelLoader is false, any other
			// level counts as hidden.
			HashSet<SelectableLevel> listed = new HashSet<SelectableLevel>(catalogue.Where(level => level != null));
			HashSet<SelectableLevel> seen = new HashSet<SelectableLevel>();
			Mysteries.Clear();
			List<SelectableLevel> moons = new List<SelectableLevel>();

			// Catalogue levels come before the round's levels, and the seen set keeps a level
			// found in both only once, at its catalogue place. Levels with no route and company
			// levels are skipped.
			foreach (SelectableLevel level in catalogue.Concat(StartOfRound.Instance.levels ?? new SelectableLevel[0]))
			{
				if (level == null || !catalog.Routes.TryGetValue(level, out Target route) || IsCompany(level, route) || !seen.Add(level))
					continue;

				bool hidden = data.Hidden.Contains(level) || !data.LevelLoader && !listed.Contains(level);
				// Locked moons are dropped unless the setting shows them.
				if (data.Locked.Contains(level) && !Settings.ShowLockedMoons.Value)
					continue;

				// A hidden moon that Reveal does not show is dropped, except in Mystery mode,
				// where it stays in the list and is recorded in Mysteries.
				if (hidden && !Reveal(level))
				{
					if (Settings.ShowHiddenMoons.Value != ShowHidden.Mystery)
						continue;

					Mysteries.Add(level);
				}

				moons.Add(level);
			}

			return moons;
		}

		/// <summary>Pick a moon at random and offer to go there over the terminal.</summary>
		internal static void RandomWindow(Terminal terminal)
		{
			StartOfRound round = StartOfRound.Instance;
			if (terminal.moonsCatalogueList == null || round == null)
				return;

			Catalog catalog = Catalog.Read(terminal);
			MoonData data = MoonData.Read();
			// Candidates leave out the current moon and any locked, selling, mystery or
			// unaffordable moon; company moons are already gone from Moons.
			List<SelectableLevel> candidates = Moons(terminal, catalog, data)
				.Where(moon => moon != round.currentLevel && !data.Locked.Contains(moon) && !Sells(moon, data)
					&& !Mysteries.Contains(moon) && !(catalog.Routes[moon].Price > terminal.groupCredits))
				.ToList();
			if (candidates.Count == 0)
			{
				Window.Show(new Window { Title = "RANDOM MOON", Text = "There is no other moon the crew can fly to right now." });
				return;
			}

			// Range's int upper bound is exclusive, so the index runs from 0 to Count - 1.
			SelectableLevel level = candidates[UnityEngine.Random.Range(0, candidates.Count)];
			Target route = catalog.Routes[level];
			string planet = NameOf(level);
			Window window = new Window
			{
				Title = "RANDOM MOON: " + planet.ToUpperInvariant(),
				Texture = MoonPicture.For(level),
				NoPicture = level.videoReel == null,
				Side = "<alpha=#99>RISK<alpha=#FF><pos=50%>" + (string.IsNullOrEmpty(level.riskLevel) ? "-" : level.riskLevel)
					+ "\n<alpha=#99>WEATHER<alpha=#FF><pos=50%>" + Tint.Weather(level.currentWeather)
					+ "\n<alpha=#99>ROUTE COST<alpha=#FF><pos=50%>" + (route.Price > 0 ? "$" + route.Price : "FREE")
					+ (route.Price > 0 ? "\n<alpha=#99>CREDITS AFTER<alpha=#FF><pos=50%>$" + (terminal.groupCredits - route.Price) : "")
			};
			window.Buttons.Add(new ToolButton { Label = route.Price > 0 ? string.Format("GO (${0})", route.Price) : "GO", Click = () => Fly(terminal, level, route) });
			// Each draw is independent, so ANOTHER can come back to the same moon; it is off when
			// there is only one candidate.
			window.Buttons.Add(new ToolButton { Label = "ANOTHER", Off = candidates.Count < 2, Click = () => RandomWindow(terminal) });
			window.Buttons.Add(new ToolButton { Label = "CANCEL", Click = Window.Close });
			Window.Show(window);
		}

		static void SettingsWindow(Terminal terminal)
		{
			// Counts how many moons carry each tag, kept sorted by tag name; selling moons and
			// mysteries are not counted, since tag filters never act on them.
			SortedDictionary<string, int> tags = new SortedDictionary<string, int>();
			MoonData data = MoonData.Read();
			foreach (SelectableLevel level in Moons(terminal, Catalog.Read(terminal), data))
			{
				if (Sells(level, data) || Mysteries.Contains(level))
					continue;

				if (data.Tags.TryGetValue(level, out HashSet<string> have))
					foreach (string tag in have)
					{
						tags.TryGetValue(tag, out int count);
						tags[tag] = count + 1;
					}
			}

			// Rebuilding the page and reopening this window shows a toggled filter in both at
			// once.
			Action again = () => { Navigator.Rebuild(terminal); SettingsWindow(terminal); };
			Window window = new Window { Title = "MOON SETTINGS" };
			List<ToolButton> filters = window.Group("FILTERS");
			filters.Add(State.ToolFor("CAN AFFORD", Affordable, again));
			filters.Add(State.ToolFor("CLEAR SKY", ClearSky, again));

			// The TAGS group is made only when at least one moon has a tag.
			List<ToolButton> tagRows = tags.Count > 0 ? window.Group("TAGS: only moons with every tag that is on") : new List<ToolButton>();
			foreach (KeyValuePair<string, int> pair in tags)
			{
				string flag = Tag + pair.Key;
				tagRows.Add(new ToolButton { Label = string.Format("{0} ({1})", pair.Key, pair.Value), Active = State.Has(flag), Click = () => { State.Toggle(flag); again(); } });
			}

			if (State.FlagsWith(Tag).Any())
				tagRows.Add(new ToolButton { Label = "CLEAR TAGS", Click = () => { State.ClearFlags(Tag); again(); } });

			Window.Show(window);
		}

		static MenuEntry Row(Terminal terminal, Catalog catalog, MoonData data, SelectableLevel level, Target route, string name, bool simulate)
		{
			// A row is dimmed when its moon is locked, or when it is not the current moon and
			// costs more than the crew's credits.
			bool here = StartOfRound.Instance.currentLevel == level;
			bool locked = data.Locked.Contains(level);
			string weather = level.currentWeather == LevelWeatherType.None ? "" : level.currentWeather.ToString();
			// The cell shows "-" for no risk, but the sort key ranks the raw value: RiskRank("B+")
			// is 3 × 10000 + 0 + 500 + 1 = 30501, and an empty risk ranks int.MaxValue.
			string riskLevel = string.IsNullOrEmpty(level.riskLevel) ? "-" : level.riskLevel;
			string weatherCell = weather.Length > 0 ? Tint.Weather(level.currentWeather) : "";

			// With contracts available, a moon without one gets an empty Short so its row still
			// has the CONTRACT cell and key; when they are unavailable the row has three cells and
			// four keys.
			Contracts.Contract contract = Contracts.Available ? Contracts.For(level) ?? new Contracts.Contract { Short = "" } : null;

			return new MenuEntry
			{
				Label = name,
				Marker = here ? Marker.Here : locked ? Marker.Locked : Marker.None,
				Command = route.Command,
				AltClick = catalog.InfoNode(route) != null ? () => Window.ShowPage(terminal, name.ToUpperInvariant(), catalog.InfoNode(route)) : (Action)null,
				Dim = locked || (!here && route.Price > terminal.groupCredits),
				Cells = contract == null
					? new[] { riskLevel, weatherCell, "$" + route.Price }
					: new[] { riskLevel, weatherCell, Contracts.Tinted(contract.Short), "$" + route.Price },
				Keys = contract == null
					? new IComparable[] { name, MoonText.RiskRank(level.riskLevel), weather, route.Price }
					: new IComparable[] { name, MoonText.RiskRank(level.riskLevel), weather, contract.Short, route.Price }
			};
		}

		/// <summary>Whether a hidden moon is shown under the current setting and its travel state.</summary>
		static bool Reveal(SelectableLevel level)
		{
			// AfterOrbit and Mystery show a hidden moon once the crew has flown there, Always
			// shows it at once, and any other setting never does.
			switch (Settings.ShowHiddenMoons.Value)
			{
			case ShowHidden.AfterOrbit: case ShowHidden.Mystery: return MoonMemory.HasFlownTo(level);
			case ShowHidden.Always: return true;
			default: return false;
			}
		}

		static MenuEntry MysteryRow()
		{
			// The empty Click leaves the row selectable while doing nothing, and its cell count
			// matches the page's columns.
			return new MenuEntry
			{
				Label = "???",
				Dim = true,
				Click = () => { },
				Cells = Contracts.Available ? new[] { "?", "?", "?", "?" } : new[] { "?", "?", "?" },
				// A mystery has every value hidden, so its keys sort it after all the others.
				Keys = Contracts.Available
					? new IComparable[] { "\uFFFF", int.MaxValue, "\uFFFF", "\uFFFF", int.MaxValue }
					: new IComparable[] { "\uFFFF", int.MaxValue, "\uFFFF", int.MaxValue }
			};
		}

		static Detail MysteryDetail()
		{
			return new Detail { Title = "???", Missing = "NO SIGNAL", Text = "A moon the autopilot does not list. Find out its name and fly there once, and it shows here like the others." };
		}

		static bool HasKeyword(Terminal terminal, string word)
		{
			// A terminal without nodes or keywords counts as not knowing the word.
			TerminalKeyword[] keywords = terminal.terminalNodes != null ? terminal.terminalNodes.allKeywords : null;
			return keywords != null && keywords.Any(keyword => keyword != null && keyword.word == word);
		}

		/// <summary>
		/// Matches digits at the start of a name, with any whitespace around them.
		/// </summary>
		static readonly System.Text.RegularExpressions.Regex LeadingNumber = new System.Text.RegularExpressions.Regex(@"^\s*\d+\s*", System.Text.RegularExpressions.RegexOptions.Compiled);

		/// <summary>A moon's display name with any leading number removed.</summary>
		internal static string NameOf(SelectableLevel level)
		{
			// "12 Foo" becomes "Foo"; a name made only of digits and spaces would clean to
			// nothing, so the raw name is kept. A null name gives "".
			string name = level.PlanetName ?? "";
			string cleaned = LeadingNumber.Replace(name, "");
			return cleaned.Length > 0 ? cleaned : name;
		}
	}
}
