/*
 * Holds every user-facing option of the mod as BepInEx config entries, read from static fields
 * across the mod. Init binds each entry to a section, a key, a default and a description, so the
 * fields stay null until it has run and nothing may read them before that. Item categories are
 * handled as three parallel arrays, one per kind of setting, with one slot per category. The same
 * array index always refers to the same category, and a loop fills those slots.
 */
using BepInEx.Configuration;
using UnityEngine.InputSystem;

namespace ClickableTerminal;

/// <summary>Every setting of the mod.</summary>
internal static class Settings
{
	/// <summary>
	/// Each field is filled once by Init from the ConfigFile passed in; until then it is null and
	/// reading .Value would throw.
	/// </summary>
	internal static ConfigEntry<bool> OwnPages;
	internal static ConfigEntry<bool> AppsInWindow;
	internal static ConfigEntry<Key> SwitchKey;
	internal static ConfigEntry<bool> SkipWelcome;
	internal static ConfigEntry<bool> SharpTerminal;
	internal static ConfigEntry<bool> ZoomToScreen;
	internal static ConfigEntry<float> CursorSpeed;
	internal static ConfigEntry<bool> LineScroll;
	internal static ConfigEntry<int> ScrollLines;
	internal static ConfigEntry<bool> ShipControls;
	internal static ConfigEntry<bool> RandomMoon;
	/// <summary>
	/// Typed by an enum, so the config file offers that enum's names (Off, Count, Kinds, Places per
	/// its description) instead of free text.
	/// </summary>
	internal static ConfigEntry<MonsterDetail> Monsters;
	internal static ConfigEntry<bool> RememberLastPage;
	internal static ConfigEntry<bool> ScreenAlwaysOn;
	internal static ConfigEntry<float> TextScale;
	internal static ConfigEntry<bool> DebugLog;
	internal static ConfigEntry<ShowHidden> ShowHiddenMoons;
	internal static ConfigEntry<bool> ShowLockedMoons;
	internal static ConfigEntry<bool> GroupMoonsByAuthor;
	internal static ConfigEntry<string> SellingMoons;
	internal static ConfigEntry<bool> ManageDecorations;
	internal static ConfigEntry<int> DecorationsOnOffer;
	internal static ConfigEntry<bool> CategorizeItems;
	internal static ConfigEntry<string> HiddenStoreCategories;
	internal static ConfigEntry<string> CategoryOrder;
	/// <summary>
	/// Readonly only fixes the array itself; its slots start null and are filled by the loop in
	/// Init. Slot i is the category the file calls "Category i+1".
	/// </summary>
	internal static readonly ConfigEntry<string>[] CategoryName = new ConfigEntry<string>[ItemCategories.Slots];
	/// <summary>
	/// Parallel to CategoryName: the same index is the same category, so the arrays must keep the
	/// same length and order.
	/// </summary>
	internal static readonly ConfigEntry<string>[] CategoryItems = new ConfigEntry<string>[ItemCategories.Slots];
	internal static readonly ConfigEntry<string>[] CategoryKeywords = new ConfigEntry<string>[ItemCategories.Slots];
	internal static ConfigEntry<string> HiddenItems;
	internal static ConfigEntry<bool> ShowAllCreatures;
	internal static ConfigEntry<bool> GroupCreaturesByAuthor;
	internal static ConfigEntry<string> ExtraCommands;
	internal static ConfigEntry<bool> ModColors;

	/// <summary>
	/// The leading numbers fix the order of sections in the saved file, since BepInEx writes the
	/// sections sorted by name; "1. General" comes before "2. Moons" and so on.
	/// </summary>
	private const string General = "1. General";
	private const string Moons = "2. Moons";
	private const string Store = "3. Store";
	private const string Categories = "4. Store categories";
	private const string Bestiary = "5. Bestiary";
	private const string CommandList = "6. Commands";

	/// <summary>
	/// Each Bind registers a key under its section and returns an entry that holds the value saved
	/// in the file when one exists, and the given default otherwise. Keys and sections must stay
	/// the same or users lose their saved values.
	/// </summary>
	internal static void Init(ConfigFile config)
	{
		OwnPages = config.Bind(General, "OwnPages", true, "Draw the terminal's pages as menus (moons, store, bestiary and the rest). Off: the game's own text pages, with the mouse, the controller and the BACK and MENU buttons still working on them.");
		AppsInWindow = config.Bind(General, "AppsInWindow", true, "Show the screens of mods made with the Interactive Terminal API (Lategame Upgrades and others) in a window over the page they were opened from, with the mouse and the controller working on them. Off: they take the whole screen, as they draw themselves.");
		// A Key enum entry, so the file accepts any Input System key name, including None.
		SwitchKey = config.Bind(General, "SwitchKey", Key.LeftAlt, "Switches between the menus and the game's own screen while you are at the terminal, until the game is closed. Either Alt works when this is LeftAlt or RightAlt. On a controller: pressing the right stick. None: no key.");
		SkipWelcome = config.Bind(General, "SkipWelcome", false, "Skip the welcome screen and open the main menu right away.");
		SharpTerminal = config.Bind(General, "SharpTerminal", true, "Draw the game at your window's resolution while you are using the terminal, so its text is sharp. The game already switches to a slightly bigger picture at the terminal, this raises that one. Everywhere else the picture stays as it was.");
		ZoomToScreen = config.Bind(General, "ZoomToScreen", false, "Zoom the camera in while using the terminal, so its screen fills the view. Helps in modpacks where the player ends up standing further from the monitor.");
		// A plain float with no range, so any value in the file is kept as written.
		CursorSpeed = config.Bind(General, "CursorSpeed", 1f, "How fast the terminal cursor follows the mouse.");
		RememberLastPage = config.Bind(General, "RememberLastPage", true, "Open the terminal on the page you left it on, instead of the main menu. Questions are not reopened.");
		ScreenAlwaysOn = config.Bind(General, "ScreenAlwaysOn", false, "Keep the terminal's screen and light on when nobody is using it, showing the last page. Only on your side.");
		ShipControls = config.Bind(General, "ShipControls", true, "The ship's teleporters, doors, lights and lever as buttons at the bottom of the STATUS panel (beside the main menu, OTHER and MODS).");
		RandomMoon = config.Bind(General, "RandomMoon", true, "A RANDOM button on MOONS, beside SETTINGS: picks a moon you can fly to and afford.");
		Monsters = config.Bind(General, "MonsterScan", MonsterDetail.Kinds, "How much MONSTER SCAN on the OTHER page tells about what is alive on the moon. Off: no such button. Count: only how many there are. Kinds: what they are, and how many of each. Places: also how many of each are inside the building and outside.");
		LineScroll = config.Bind(General, "LineScroll", true, "On the pages the game prints as text, scroll a few lines at a time instead of a third of the page. Stands aside when Terminal Scroll Patch is installed.");
		// AcceptableValueRange makes BepInEx clamp the value into 1..30: a file holding 50 reads
		// as 30, and 0 reads as 1.
		ScrollLines = config.Bind(General, "ScrollLines", 8, new ConfigDescription("How many lines one turn of the mouse wheel scrolls with LineScroll.", new AcceptableValueRange<int>(1, 30)));
		// Clamped into 0.6..1, so the text can only shrink from the terminal's own size. A value
		// of 1.5 in the file reads as 1.
		TextScale = config.Bind(General, "TextScale", 1f, new ConfigDescription("Size of the text on the pages that have no size of their own (moons, store, bestiary, storage and the main menu do). 1 is the terminal's own letter size, smaller fits more rows on the screen. The - and + buttons change it per page until the game is closed.", new AcceptableValueRange<float>(0.6f, 1f)));
		DebugLog = config.Bind(General, "DebugLog", false, "Write to the log which pages the terminal loads and what it shows. Turn it on when you report a bug.");
		// Uses the ShowHidden enum, whose names Never, AfterOrbit, Mystery and Always are the
		// values the description explains.
		ShowHiddenMoons = config.Bind(Moons, "ShowHiddenMoons", ShowHidden.Never, "When to list the moons that are kept off the catalogue, like Embrion and Artifice, or the ones a mod has hidden. Never: they stay secret, you have to know the name. AfterOrbit: listed once this save has flown there. Mystery: listed as ??? until this save has flown there, then by name. Always: listed from the start.");
		ShowLockedMoons = config.Bind(Moons, "ShowLockedMoons", false, "List the moons a mod has locked: they are known, but nobody can fly there yet. They get a padlock after the name.");
		GroupMoonsByAuthor = config.Bind(Moons, "GroupMoonsByAuthor", false, "Split the moon list into sections by who made the moons: the game's own first, then one section per author. Several moon mods by the same author share a section. Needs LethalLevelLoader or DawnLib to know who made what.");
		// A comma-separated list kept as one string. The description says that names no installed
		// moon has are skipped.
		SellingMoons = config.Bind(Moons, "SellingMoons", "Galetry, Shutter, Oxyde, Cordillera", "Moons that buy scrap like the Company does, comma separated. They are listed with the Company under COMPANY MOONS at the top of the moon list. A name that no installed moon has is simply skipped.");
		ModColors = config.Bind(Moons, "ModColors", false, "Weathers in the colours WeatherRegistry gives them, and contracts in Contracted's colour. Off: everything in the terminal's colour.");
		ManageDecorations = config.Bind(Store, "ManageDecorations", true, "Let this mod set how many decorations and suits are on sale (DecorationsOnOffer). Off: the selection is left to the game or to another mod. Always off while StoreRotationConfig is installed.");
		// The range runs from -1 so that -1 stays a legal value. For example, 0 leaves the count
		// to the game, -1 puts everything on sale, and 45 in the file is clamped to 40.
		DecorationsOnOffer = config.Bind(Store, "DecorationsOnOffer", -1, new ConfigDescription("How many decorations and suits are on sale each quota. 0 leaves it to the game (four or five), -1 puts every one of them on sale at once. This changes what can be bought, not only what is listed, so everyone in the lobby should have the same number. It takes effect the next time the store's selection changes.", new AcceptableValueRange<int>(-1, 40)));
		// Empty by default, so no store part is hidden until the user names one.
		HiddenStoreCategories = config.Bind(Store, "HiddenStoreCategories", "", "Parts of the store that are not listed, comma separated. Example: DECORATIONS, SUITS");
		HiddenItems = config.Bind(Store, "HiddenItems", "", "Things the store does not list, by name, comma separated: items, vehicles, upgrades, decorations, suits. For what another mod hides from the game's own store text. They can still be bought by typing. Capitals, spaces and punctuation do not matter. Example: Jetpack, Pro-flashlight, Cruiser");
		CategorizeItems = config.Bind(Store, "CategorizeItems", true, "Sort the items into categories (LIGHTING, MELEE, FIREARMS...). Off: one ITEMS section with everything in it.");
		// Bound under the Categories section with a key containing spaces, unlike the other keys.
		// Its numbers refer to the "Category N" sections bound below.
		CategoryOrder = config.Bind(Categories, "Category order", "", "The order of the categories in the store, by their numbers below, comma separated, like 3, 1, 2. Categories left out follow in their own order.");
		// Runs once per slot in ItemCategories.Slots. For example, index 0 binds "Category 1
		// name", "Category 1 items" and "Category 1 keywords", each taking its default from
		// ItemCategories for index 0.
		for (int index = 0; index < ItemCategories.Slots; index++)
		{
			// The user-facing number is index + 1, so slot 0 is shown as Category 1 and matches
			// the numbers used in Category order.
			string section = "Category " + (index + 1);
			// The default name comes from ItemCategories per slot. The description makes an empty
			// name disable that category.
			CategoryName[index] = config.Bind(Categories, section + " name", ItemCategories.DefaultName(index), "The name of the category in the store. Empty: the category is not used, its items go to the others or to OTHER.");
			CategoryItems[index] = config.Bind(Categories, section + " items", ItemCategories.DefaultItems(index), "Whole item names that always go to this category, comma separated. Beats everything else. Capitals, spaces and punctuation do not matter. Example: Flashlight, Pro-flashlight");
			// All three keys of a slot share the Categories section and differ only by their
			// suffix, so each suffix must stay unique within a slot.
			CategoryKeywords[index] = config.Bind(Categories, section + " keywords", ItemCategories.DefaultWords(index), "Words that put an item in this category when they are anywhere in its name or in the name of its script, comma separated. The longest matching word wins over shorter ones in other categories.");
		}
		// Bound under the Bestiary section, and false by default, so creature files stay closed
		// unless the user turns it on.
		ShowAllCreatures = config.Bind(Bestiary, "ShowAllCreatures", false, "List every creature file and let it be opened without scanning the creature first. Nothing is written to the save, the files close again when this is turned off.");
		GroupCreaturesByAuthor = config.Bind(Bestiary, "GroupCreaturesByAuthor", false, "Split the creature list into sections by who made the creatures: the game's own first, then one section per author. Several mods by the same author share a section.");
		// One string in the format Label=command, with entries separated by semicolons. For
		// example, "Emote shop=emotes; Upgrades=lgu" holds two entries.
		ExtraCommands = config.Bind(CommandList, "ExtraCommands", "", "Your own entries for the command list, for commands the terminal does not show. Label=what to type, separated by semicolons. Example: Emote shop=emotes; Upgrades=lgu");
	}
}
