// Stand-in for what Lethal Company's scene and assets hold: the ship, its terminal with its screen and keyword tree,
// moons, store, creatures, logs and scrap. A small world written fresh for the stand-in, in the shapes the game's texts
// take, so the terminal's replies can be worked out from it. The host builds it once the plugins are loaded.
using System.Collections.Generic;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

public static class World
{
    private static readonly List<TerminalKeyword> Keywords = new List<TerminalKeyword>();
    private static TerminalKeyword buy, info, route, view, simulate;
    private static readonly Dictionary<int, System.Type> Upgrades = new Dictionary<int, System.Type>();

    /// <summary>Builds the scene: managers, the player, the ship and its terminal. The terminal starts on the first frame.</summary>
    public static Terminal Build()
    {
        Keywords.Clear();
        Upgrades.Clear();
        new GameObject("NetworkManager").AddComponent<NetworkManager>();
        // This stub lets the singleton be assigned from outside, so the manager that was just
        // added is looked up and set here by hand. In Netcode for GameObjects, the Singleton
        // property has a private setter, and the NetworkManager sets it on itself when it is
        // enabled.
        NetworkManager.Singleton = Object.FindObjectOfType<NetworkManager>();
        var network = new GameObject("GameNetworkManager").AddComponent<GameNetworkManager>();
        GameNetworkManager.Instance = network;
        var player = new GameObject("Player").AddComponent<PlayerControllerB>();
        player.gameplayCamera = new GameObject("MainCamera").AddComponent<Camera>();
        player.gameplayCamera.transform.position = new Vector3(0, 0, -1500);   // the player stands before the screen
        network.localPlayerController = player;
        HUDManager.Instance = new GameObject("HUDManager").AddComponent<HUDManager>();
        HUDManager.Instance.playerScreenTexture = new GameObject("PlayerScreen", typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
        TimeOfDay.Instance = new GameObject("TimeOfDay").AddComponent<TimeOfDay>();
        RoundManager.Instance = new GameObject("RoundManager").AddComponent<RoundManager>();
        StartOfRound round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        StartOfRound.Instance = round;
        round.shipRoomLights = new GameObject("ShipLights").AddComponent<ShipLights>();

        Terminal terminal = Screen(player);
        terminal.groupCredits = ES3.Load("GroupCredits", network.currentSaveFileName, 60);
        Nodes(terminal);
        Moons(terminal, round);
        Store(terminal, round);
        Creatures(terminal, round);
        Logs(terminal);
        Ship(round, player);
        terminal.terminalNodes.allKeywords = Keywords.ToArray();
        terminal.RotateShipDecorSelection();
        return terminal;
    }

    // The terminal's screen: a canvas, the scroll view with its viewport, the input field and its text, the
    // scrollbar, the picture and the credits readout in its box.
    private static Terminal Screen(PlayerControllerB player)
    {
        var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        var root = (RectTransform)canvas.transform;
        root.sizeDelta = new Vector2(800, 600);
        var terminalObject = new GameObject("TerminalScript");
        Terminal terminal = terminalObject.AddComponent<Terminal>();
        terminal.terminalUIScreen = canvas.GetComponent<Canvas>();
        terminal.terminalLight = new GameObject("TerminalLight").AddComponent<Light>();
        terminal.terminalAudio = terminalObject.AddComponent<AudioSource>();
        // This stub lets an AudioClip be made with new and given a name. In Unity the AudioClip
        // constructor is not public, and clips are made through AudioClip.Create.
        terminal.keyboardClips = new[] { new AudioClip { name = "Key" } };

        var scroll = new GameObject("Scroll View", typeof(RectTransform), typeof(ScrollRect));
        Stretch(scroll.transform, root);
        var viewport = new GameObject("Viewport", typeof(RectTransform), typeof(RectMask2D));
        Stretch(viewport.transform, (RectTransform)scroll.transform);
        var content = new GameObject("Content", typeof(RectTransform), typeof(ContentSizeFitter));
        var contentRect = (RectTransform)content.transform;
        contentRect.SetParent(viewport.transform, false);
        contentRect.anchorMin = new Vector2(0, 1); contentRect.anchorMax = new Vector2(1, 1); contentRect.pivot = new Vector2(0.5f, 1);
        contentRect.sizeDelta = new Vector2(0, 600);
        var field = new GameObject("InputField", typeof(RectTransform), typeof(TMP_InputField));
        Stretch(field.transform, contentRect);
        var text = new GameObject("Text", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Stretch(text.transform, (RectTransform)field.transform);
        text.fontSize = 20;
        text.color = new Color(0.2f, 1f, 0.3f);
        text.margin = new Vector4(10, 10, 10, 10);
        var input = field.GetComponent<TMP_InputField>();
        input.textComponent = text;
        var scrollRect = scroll.GetComponent<ScrollRect>();
        scrollRect.viewport = (RectTransform)viewport.transform;
        scrollRect.content = contentRect;
        terminal.screenText = input;

        var bar = new GameObject("Scrollbar", typeof(RectTransform), typeof(Scrollbar), typeof(CanvasGroup));
        var barRect = (RectTransform)bar.transform;
        barRect.SetParent(root, false);
        barRect.anchorMin = new Vector2(1, 0); barRect.anchorMax = new Vector2(1, 1); barRect.pivot = new Vector2(1, 0.5f);
        barRect.sizeDelta = new Vector2(12, 0);
        var handle = new GameObject("Handle", typeof(RectTransform), typeof(Image));
        Stretch(handle.transform, barRect);
        terminal.scrollBarVertical = bar.GetComponent<Scrollbar>();
        terminal.scrollBarVertical.handleRect = (RectTransform)handle.transform;
        terminal.scrollBarVertical.value = 1;
        terminal.scrollBarCanvasGroup = bar.GetComponent<CanvasGroup>();
        player.terminalScrollVertical = terminal.scrollBarVertical;

        var image = new GameObject("TerminalImage", typeof(RectTransform), typeof(RawImage), typeof(Mask));
        Stretch(image.transform, root);
        terminal.terminalImage = image.GetComponent<RawImage>();
        terminal.terminalImage.enabled = false;
        terminal.terminalImageMask = image.GetComponent<Mask>();

        var box = new GameObject("CreditsBox", typeof(RectTransform), typeof(Image));
        var boxRect = (RectTransform)box.transform;
        boxRect.SetParent(root, false);
        boxRect.anchorMin = boxRect.anchorMax = boxRect.pivot = new Vector2(1, 1);
        boxRect.anchoredPosition = new Vector2(-20, -8);
        boxRect.sizeDelta = new Vector2(110, 30);
        terminal.topRightText = new GameObject("CreditsText", typeof(RectTransform), typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        Stretch(terminal.topRightText.transform, boxRect);
        terminal.topRightText.fontSize = 22;
        terminal.playerScreenTexHighRes = new RenderTexture(860, 520, 24);
        return terminal;
    }

    private static void Stretch(Transform child, RectTransform parent)
    {
        var rect = (RectTransform)child;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.sizeDelta = Vector2.zero; rect.anchoredPosition = Vector2.zero;
    }

    public static TerminalNode Node(string name, string text, bool clear = true)
    {
        var node = ScriptableObject.CreateInstance<TerminalNode>();
        node.name = name;
        node.displayText = text;
        node.clearPreviousText = clear;
        return node;
    }

    public static TerminalKeyword Word(string word, TerminalNode result = null, bool isVerb = false)
    {
        var keyword = ScriptableObject.CreateInstance<TerminalKeyword>();
        keyword.name = keyword.word = word;
        keyword.isVerb = isVerb;
        keyword.specialKeywordResult = result;
        keyword.compatibleNouns = new CompatibleNoun[0];
        Keywords.Add(keyword);
        return keyword;
    }

    /// <summary>A noun under a verb: "verb noun" loads the result.</summary>
    public static TerminalKeyword Pair(TerminalKeyword verb, string noun, TerminalNode result, bool byDefault = false)
    {
        TerminalKeyword word = Keywords.FirstOrDefault(each => each.word == noun && !each.isVerb) ?? Word(noun);
        if (byDefault) word.defaultVerb = verb;
        verb.compatibleNouns = verb.compatibleNouns.Concat(new[] { new CompatibleNoun { noun = word, result = result } }).ToArray();
        return word;
    }

    /// <summary>A question answered by CONFIRM or DENY.</summary>
    private static TerminalNode Question(string name, string text, TerminalNode confirmed)
    {
        TerminalNode node = Node(name, text + "\n\nPlease CONFIRM or DENY.\n\n");
        node.overrideOptions = true;
        node.isConfirmationNode = true;
        node.terminalOptions = new[]
        {
            new CompatibleNoun { noun = Keywords.First(each => each.word == "confirm"), result = confirmed },
            new CompatibleNoun { noun = Keywords.First(each => each.word == "deny"), result = Node("cancel", "Cancelled order.\n\n") }
        };
        return node;
    }

    private static void Nodes(Terminal terminal)
    {
        var list = ScriptableObject.CreateInstance<TerminalNodesList>();
        terminal.terminalNodes = list;
        for (int i = 0; i < 25; i++) list.specialNodes.Add(Node("special" + i, "[There was no action supplied with the word.]\n\n"));
        list.specialNodes[1] = Node("Welcome", "Welcome to the FORTUNE-9 OS\n\tCourtesy of the Company\n\nType \"Help\" for a list of commands.\n\n");
        list.specialNodes[2] = Node("CannotAfford", "You could not afford these items!\nYour balance is [playerCredits]. Total cost of these items is [totalCost].\n\n");
        list.specialNodes[3] = Node("CannotRoute", "Unable to route the ship currently. It must be in orbit around a moon to route the autopilot.\n\n");
        list.specialNodes[4] = Node("AlreadyUnlocked", "You already have this unlockable.\n\n");
        list.specialNodes[5] = Node("DropshipFull", "The delivery vehicle cannot hold more than 12 items at a time. Please pick up items when they land!\n\n");
        list.specialNodes[10] = Node("ParserError", "[There was no action supplied with the word.]\n\n");
        list.specialNodes[13] = Node("HelpCommands", ">MOONS\nTo see the list of moons the autopilot can route to.\n\n>STORE\nTo see the company store's selection of useful items.\n\n"
            + ">BESTIARY\nTo see the list of wildlife on record.\n\n>STORAGE\nTo access objects placed into storage.\n\n>OTHER\nTo see the list of other commands\n\n[numberOfItemsOnRoute]\n");
        list.specialNodes[20] = Node("SwitchedCam", "Switched radar target.\n\n");
        list.specialNodes[21] = Node("PingedBooster", "Pinged radar booster.\n\n");
        list.specialNodes[22] = Node("SentTransmission", "Transmitted message.\n\n");
        list.specialNodes[23] = Node("FlashedBooster", "Flashed radar booster.\n\n");

        Word("confirm"); Word("deny");
        buy = Word("buy", null, true); info = Word("info", null, true); route = Word("route", null, true);
        view = Word("view", null, true); simulate = Word("simulate", null, true);
        Word("help", list.specialNodes[13]);
        Word("other", Node("OtherCommands", "Other commands:\n\n>VIEW MONITOR\nTo toggle on AND off the main monitor's map cam\n\n"
            + ">SWITCH [Player name]\nTo switch view to a player on the main monitor\n\n>PING [Radar booster name]\nTo make a radar booster play a noise.\n\n"
            + ">FLASH [Radar booster name]\nTo make a radar booster flash.\n\n>TRANSMIT [message]\nTo transmit a message with the signal translator\n\n"
            + ">SCAN\nTo scan for the number of items left on the current planet.\n\n"));
        var monitor = Node("ViewInsideShipCam", "Toggling the main monitor's map cam on the terminal.\n\n");
        monitor.terminalEvent = "switchCamera";
        Pair(view, "monitor", monitor);
        Word("scan", Node("ScanInfo", "[scanForItems]\n\n"));
        var ejected = Node("EjectPlayers", "Ejecting the crew.\n\n");
        ejected.terminalEvent = "ejectPlayers";
        Word("eject", Question("EjectPlayersConfirm", "This will fire the whole crew out of the airlock and start the run over.", ejected));
    }

    private static readonly (string name, string noun, string scene, string risk, int price, LevelWeatherType weather, bool listed)[] MoonList =
    {
        ("41 Experimentation", "experimentation", "Level1Experimentation", "D", 0, LevelWeatherType.None, true),
        ("220 Assurance", "assurance", "Level2Assurance", "D", 0, LevelWeatherType.Foggy, true),
        ("56 Vow", "vow", "Level3Vow", "C", 0, LevelWeatherType.Rainy, true),
        ("71 Gordion", "company", "CompanyBuilding", "Safe", 0, LevelWeatherType.None, true),
        ("8 Titan", "titan", "Level8Titan", "S+", 700, LevelWeatherType.None, true),
        ("5 Embrion", "embrion", "Level11Embrion", "B", 150, LevelWeatherType.None, false),
    };

    private static void Moons(Terminal terminal, StartOfRound round)
    {
        Word("moons", Node("MoonsCatalogue", "Welcome to the exomoons catalogue.\nTo route the autopilot to a moon, use the word ROUTE.\nTo learn about any moon, use the word INFO.\n"
            + "____________________________\n\n* The Company Building   //   Buying at [companyBuyingPercent].\n\n"));
        foreach (var moon in MoonList) AddMoon(terminal, moon.name, moon.noun, moon.scene, moon.risk, moon.price, moon.weather, moon.listed);
        round.currentLevel = round.levels[0];
        Keywords.First(keyword => keyword.word == "moons").specialKeywordResult.displayText += "\n";
    }

    /// <summary>
    /// A moon, with its route, info and simulate words and its line in the catalogue when it is listed; as the game's own
    /// are made, and as a moon mod adds one to the running terminal.
    /// </summary>
    public static SelectableLevel AddMoon(Terminal terminal, string name, string noun, string scene, string risk, int price, LevelWeatherType weather, bool listed)
    {
        StartOfRound round = StartOfRound.Instance;
        int id = round.levels.Length;
        var level = ScriptableObject.CreateInstance<SelectableLevel>();
        level.name = level.sceneName = scene;
        level.PlanetName = name;
        level.levelID = id;
        level.riskLevel = risk;
        level.currentWeather = weather;
        // The weathers the game may roll for the moon: every other one of the game's, from the moon's own place.
        level.randomWeathers = scene == "CompanyBuilding" ? new RandomWeatherWithVariables[0]
            : Enumerable.Range(0, 6).Where(each => (each + id) % 2 == 0 || each == (int)weather).Select(each => new RandomWeatherWithVariables { weatherType = (LevelWeatherType)each }).ToArray();
        round.levels = round.levels.Append(level).ToArray();
        string plain = name.Substring(name.IndexOf(' ') + 1);
        if (listed)
        {
            terminal.moonsCatalogueList = terminal.moonsCatalogueList.Append(level).ToArray();
            if (scene != "CompanyBuilding") Keywords.First(keyword => keyword.word == "moons").specialKeywordResult.displayText += "* " + plain + " [planetTime:" + id + "]\n";
        }
        var routed = Node("route" + plain, "Routing autopilot to " + name + ".\nYour new balance is [playerCredits].\n\nPlease enjoy your flight.\n\n");
        routed.buyRerouteToMoon = id;
        routed.itemCost = price;
        var asked = Question(noun + "Route", "The cost to route to " + name + " is [totalCost]. It is currently [planetTime:" + id + "] on this moon.", routed);
        asked.buyRerouteToMoon = -2;
        asked.itemCost = price;
        Pair(route, noun, asked);
        var about = Node(noun + "Info", name.ToUpperInvariant() + "\n----------------------\n\nPOPULATION: None.\nCONDITIONS: Made up for the stand-in world, with "
            + (weather == LevelWeatherType.None ? "clear skies" : weather.ToString().ToLowerInvariant() + " weather") + ".\nFAUNA: Unknown.\n\n");
        about.displayPlanetInfo = id;
        Pair(info, noun, about);
        Pair(simulate, noun, Node(noun + "Simulate", "Simulating arrival to " + name + "\nAnalyzing potential remnants found on surface.\n\n"
            + "* Catastrophic failure // Chance: " + (2 + id) + "%\n* Landing gear jam // Chance: " + (10 + id * 3) + "%\n* Smooth landing // Chance: " + (88 - id * 4) + "%\n\n"));
        Join(terminal);
        return level;
    }

    private static readonly (string name, string noun, int price, System.Type type, float weight)[] ItemList =
    {
        ("Walkie-talkie", "walkie", 12, typeof(WalkieTalkie), 1f),
        ("Flashlight", "flashlight", 15, typeof(FlashlightItem), 1f),
        ("Shovel", "shovel", 30, typeof(Shovel), 1.08f),
        ("Pro-flashlight", "proflashlight", 25, typeof(FlashlightItem), 1.05f),
        ("Stun grenade", "stun", 30, typeof(StunGrenadeItem), 1.05f),
        ("Boombox", "boombox", 60, typeof(BoomboxItem), 1.16f),
        ("Jetpack", "jetpack", 900, typeof(JetpackItem), 1.52f),
    };

    private static readonly (string name, string noun, int price, int type, bool always, bool stored, System.Type spawns)[] UnlockableList =
    {
        ("Teleporter", "teleporter", 375, 1, true, false, typeof(ShipTeleporter)),
        ("Inverse Teleporter", "inverse", 425, 1, true, false, typeof(ShipTeleporter)),
        ("Signal translator", "signal", 255, 1, true, false, typeof(SignalTranslator)),
        ("Loud horn", "horn", 100, 1, true, true, null),
        ("Jack-o-Lantern", "jackolantern", 50, 1, false, false, null),
        ("Record player", "record", 120, 1, false, true, null),
        ("Television", "television", 130, 1, false, false, null),
        ("Goldfish", "goldfish", 50, 1, false, false, null),
        ("Welcome mat", "welcome", 40, 1, false, false, null),
        ("Plushie pajama man", "plushie", 100, 1, false, false, null),
        ("Green suit", "green", 60, 0, false, false, null),
        ("Hazard suit", "hazard", 90, 0, false, false, null),
        ("Pajama suit", "pajama", 900, 0, false, false, null),
    };

    private static void Store(Terminal terminal, StartOfRound round)
    {
        var items = new List<Item>();
        for (int index = 0; index < ItemList.Length; index++)
        {
            var entry = ItemList[index];
            var item = ScriptableObject.CreateInstance<Item>();
            item.name = item.itemName = entry.name;
            item.creditsWorth = entry.price;
            item.weight = entry.weight;
            item.spawnPrefab = new GameObject(entry.name, entry.type);
            item.spawnPrefab.SetActive(false);
            items.Add(item);
            var bought = Node("buy" + entry.noun + "2", "Ordered [variableAmount] " + entry.name + "s. Your new balance is [playerCredits].\n\n"
                + "Our contractors enjoy fast, free shipping while on the job! Any purchased items will arrive hourly at your approximate location.\n\n");
            bought.buyItemIndex = index;
            var asked = Question("buy" + entry.noun, "You have requested to order " + entry.name + "s. Amount: [variableAmount].\nTotal cost of items: [totalCost].", bought);
            asked.buyItemIndex = index;
            Pair(buy, entry.noun, asked, true);
            Pair(info, entry.noun, Node(entry.noun + "Info", entry.name.ToUpperInvariant() + "\n\nA tool the Company sells to its crews, written fresh for the stand-in store.\n\n"));
        }
        terminal.buyableItemsList = items.ToArray();
        terminal.buyableVehicles = new[] { new BuyableVehicle { vehicleDisplayName = "Company Cruiser", creditsWorth = 370 } };
        terminal.itemSalesPercentages = Enumerable.Repeat(100, items.Count + 1).ToArray();
        terminal.itemSalesPercentages[2] = 80;   // the shovel is on sale
        var cruiser = Node("buyCruiser2", "Ordered the Company Cruiser. Your new balance is [playerCredits].\n\nIt arrives with the next delivery.\n\n");
        cruiser.buyVehicleIndex = 0;
        var cruiserAsked = Question("buyCruiser", "You have requested to order the Company Cruiser. Total cost: [totalCost].", cruiser);
        cruiserAsked.buyVehicleIndex = 0;
        Pair(buy, "cruiser", cruiserAsked, true);

        round.unlockablesList = ScriptableObject.CreateInstance<UnlockablesList>();
        for (int id = 0; id < UnlockableList.Length; id++)
        {
            var entry = UnlockableList[id];
            var bought = Node("unlock" + entry.noun + "2", "Ordered the " + entry.name + "! Your new balance is [playerCredits].\nPress [B] to rearrange objects in your ship and [V] to confirm.\n\n");
            bought.shipUnlockableID = id;
            bought.buyUnlockable = true;
            bought.itemCost = entry.price;
            var asked = Question("unlock" + entry.noun, "You have requested to order the " + entry.name + ".\nTotal cost of item: [totalCost].", bought);
            asked.shipUnlockableID = id;
            asked.buyUnlockable = true;
            asked.itemCost = entry.price;
            asked.creatureName = entry.name;
            Pair(buy, entry.noun, asked, true);
            round.unlockablesList.unlockables.Add(new UnlockableItem
            {
                unlockableName = entry.name, unlockableType = entry.type, alwaysInStock = entry.always,
                alreadyUnlocked = entry.stored, hasBeenUnlockedByPlayer = entry.stored, inStorage = entry.stored, shopSelectionNode = asked
            });
            if (entry.spawns != null) Upgrades[id] = entry.spawns;
        }
        Word("storage", Node("Storage", "While moving furniture with [B], you can press [X] to send it to storage. You can call it back from storage here.\n\nThese are the items in storage:\n[unlockablesInStorage]\n\n"));
        Word("store", Node("StoreMenu", "Welcome to the Company store.\nUse words BUY and INFO on any item.\n____________________________\n\n[buyableItemsList]\n\n"
            + "SHIP UPGRADES:\n* Teleporter  //  $375\n* Inverse Teleporter  //  $425\n* Signal translator  //  $255\n* Loud horn  //  $100\n\n"
            + "The selection of ship decor rotates per-quota. Be sure to check back next week:\n------------------------------\n[unlockablesSelectionList]\n\n"));
    }

    /// <summary>A ship object bought: unlocked, and the teleporters and the signal translator placed in the ship.</summary>
    public static void Unlock(int id)
    {
        UnlockableItem unlockable = StartOfRound.Instance.unlockablesList.unlockables[id];
        unlockable.alreadyUnlocked = unlockable.hasBeenUnlockedByPlayer = true;
        if (!Upgrades.TryGetValue(id, out System.Type spawns)) return;
        var placed = new GameObject(unlockable.unlockableName);
        if (spawns == typeof(ShipTeleporter))
        {
            var button = new GameObject("TeleportButton").AddComponent<InteractTrigger>();
            var teleporter = placed.AddComponent<ShipTeleporter>();
            teleporter.isInverseTeleporter = unlockable.unlockableName.StartsWith("Inverse");
            teleporter.buttonTrigger = button;
        }
        else placed.AddComponent(spawns);
    }

    private static readonly (string name, string noun, bool outside, float power, int hp)[] CreatureList =
    {
        ("Snare flea", "snare", false, 1f, 2), ("Bracken", "bracken", false, 3f, 6), ("Eyeless dog", "eyeless", true, 2f, 12), ("Hoarding bug", "hoarding", false, 1f, 3),
    };

    private static void Creatures(Terminal terminal, StartOfRound round)
    {
        for (int id = 0; id < CreatureList.Length; id++)
        {
            var entry = CreatureList[id];
            AddCreature(terminal, entry.name, entry.noun, entry.outside, entry.power, entry.hp, round.levels[id % 3]);
        }
        terminal.scannedEnemyIDs.AddRange(new[] { 0, 1 });
        terminal.newlyScannedEnemyIDs.Add(1);
        Word("bestiary", Node("Bestiary", "BESTIARY\n\nTo access a creature file, type \"INFO\" after its name.\n---------------------------------\n\n[currentScannedEnemiesList]\n\n"));
    }

    // Words made after the terminal was built join the running terminal.
    private static void Join(Terminal terminal)
    {
        if (terminal.terminalNodes.allKeywords.Length > 0)
            terminal.terminalNodes.allKeywords = terminal.terminalNodes.allKeywords.Concat(Keywords.Except(terminal.terminalNodes.allKeywords)).ToArray();
    }

    /// <summary>A creature living on a moon, with its file and its info word; as the game's own are made, and as a mod adds one.</summary>
    public static EnemyType AddCreature(Terminal terminal, string name, string noun, bool outside, float power, int hp, SelectableLevel level)
    {
        int id = terminal.enemyFiles.Count;
        var type = ScriptableObject.CreateInstance<EnemyType>();
        type.name = type.enemyName = name;
        type.PowerLevel = power;
        type.isOutsideEnemy = outside;
        type.enemyPrefab = new GameObject(name);
        type.enemyPrefab.SetActive(false);
        type.enemyPrefab.AddComponent<EnemyAI>().enemyHP = hp;
        var scan = new GameObject("ScanNode").AddComponent<ScanNodeProperties>();
        scan.transform.SetParent(type.enemyPrefab.transform, false);
        scan.creatureScanID = id;
        var file = Node(noun + "File", name.ToUpperInvariant() + "\n\nSigurd's danger level: " + (power * 30) + "%\n\n"
            + "Scientific name: Made-up creature of the stand-in world.\n\nIt lives " + (outside ? "outside" : "inside the facilities") + " and is to be avoided by any crew that values its quota.\n\n");
        file.creatureFileID = id;
        file.creatureName = name;
        terminal.enemyFiles.Add(file);
        Pair(info, noun, file, true);
        (outside ? level.OutsideEnemies : level.Enemies).Add(new SpawnableEnemyWithRarity { enemyType = type, rarity = 30 });
        Join(terminal);
        return type;
    }

    private static readonly (string name, string noun, string text)[] LogList =
    {
        ("Smells here!", "smells", "Dear diary, the ship smells of the last crew's lunch. Nobody will own up to it."),
        ("Swing of things", "swing", "Getting into the swing of things. The Company says we are on quota, and that is what counts."),
        ("Shady", "shady", "The autopilot took us somewhere it did not list. I did not like the look of the place."),
    };

    private static void Logs(Terminal terminal)
    {
        for (int id = 0; id < LogList.Length; id++)
        {
            var log = Node(LogList[id].noun + "Log", LogList[id].name.ToUpperInvariant() + "\n\n" + LogList[id].text + "\n\n");
            log.storyLogFileID = id;
            log.creatureName = LogList[id].name;
            terminal.logEntryFiles.Add(log);
            Pair(view, LogList[id].noun, log);
        }
        terminal.unlockedStoryLogs.AddRange(new[] { 0, 1 });
        Word("sigurd", Node("LogsList", "SIGURD'S LOG ENTRIES\n\nTo read a log, use keyword \"VIEW\" before its name.\n----------------------------\n\n[currentUnlockedLogsList]\n\n"));
    }

    // The ship: the radar and who it watches, scrap on board and on the moon, the doors' buttons and the lever.
    private static void Ship(StartOfRound round, PlayerControllerB player)
    {
        round.mapScreen = new GameObject("MapScreen").AddComponent<ManualCameraRenderer>();
        round.mapScreen.cam = new GameObject("MapCamera").AddComponent<Camera>();
        round.mapScreen.cam.targetTexture = new RenderTexture(256, 256, 24) { name = "MapTexture" };
        round.mapScreen.cam.enabled = false;
        var booster = new GameObject("RadarBooster").AddComponent<RadarBoosterItem>();
        booster.isInShipRoom = booster.isInElevator = true;
        round.mapScreen.radarTargets.Add(new TransformAndName(player.transform, player.playerUsername, false));
        round.mapScreen.radarTargets.Add(new TransformAndName(booster.transform, "Bravo", true));

        RoundManager.Instance.spawnedScrapContainer = new GameObject("Environment").transform;
        RoundManager.Instance.spawnedScrapContainer.gameObject.SetActive(false);   // the moon's scrap is there once the ship lands
        // Two bones too, small scrap of one kind such as TooMuchScrap merges.
        var kinds = new Dictionary<string, Item>();
        foreach (var (name, value, inShip, twoHanded) in new[] { ("Large axle", 45, true, true), ("Golden cup", 80, true, false), ("Cash register", 120, true, true),
                     ("Bone", 4, true, false), ("Bone", 6, true, false), ("Magnifying glass", 60, false, false), ("Airhorn", 52, false, false) })
        {
            if (!kinds.TryGetValue(name, out Item item))
            {
                kinds[name] = item = ScriptableObject.CreateInstance<Item>();
                item.name = item.itemName = name;
                item.isScrap = true;
                item.minValue = value / 2;
                item.maxValue = value * 2;
                item.twoHanded = twoHanded;
            }
            var scrap = new GameObject(name).AddComponent<GrabbableObject>();
            scrap.itemProperties = item;
            scrap.scrapValue = value;
            scrap.isInShipRoom = scrap.isInElevator = inShip;
            if (!inShip) scrap.transform.SetParent(RoundManager.Instance.spawnedScrapContainer, false);
        }

        foreach (string button in new[] { "StartButton", "StopButton" })
        {
            var trigger = new GameObject(button).AddComponent<InteractTrigger>();
            bool closes = button == "StopButton";
            trigger.onInteract.AddListener(_ => round.hangarDoorsClosed = closes);
        }
        var lever = new GameObject("StartGameLever").AddComponent<StartMatchLever>();
        lever.triggerScript = lever.gameObject.AddComponent<InteractTrigger>();
        var door = new GameObject("BigDoor").AddComponent<TerminalAccessibleObject>();
        door.objectCode = "c3";
    }
}
