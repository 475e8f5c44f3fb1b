// Stand-in for Lethal Company's Terminal: it keeps the screen text and what is typed on it, the credits, the keyword
// tree, the store and the dropship, and works out every reply from them. OnSubmit parses what was typed against the
// keyword tree; LoadNewNode shows a node post-processed and runs its event; LoadNewNodeIfAffordable prices and charges.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using GameNetcodeStuff;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Terminal : MonoBehaviour
{
    public TerminalNodesList terminalNodes;
    public TMP_InputField screenText;
    public TextMeshProUGUI topRightText;
    public string currentText = "";
    public int textAdded;
    public bool modifyingText;
    public TerminalNode currentNode;
    public bool terminalInUse;
    public bool usedTerminalThisSession;

    public int groupCredits = 60;
    public int playerDefinedAmount = 1;
    public int totalCostOfItems;
    public int numberOfItemsInDropship;
    public bool hasWarrantyTicket;
    public Item[] buyableItemsList = new Item[0];
    public BuyableVehicle[] buyableVehicles = new BuyableVehicle[0];
    public int[] itemSalesPercentages = new int[0];
    public List<TerminalNode> ShipDecorSelection = new List<TerminalNode>();
    public SelectableLevel[] moonsCatalogueList = new SelectableLevel[0];

    public List<TerminalNode> enemyFiles = new List<TerminalNode>();
    public List<int> scannedEnemyIDs = new List<int>();
    public List<int> newlyScannedEnemyIDs = new List<int>();
    public List<TerminalNode> logEntryFiles = new List<TerminalNode>();
    public List<int> unlockedStoryLogs = new List<int>();

    public Texture displayingPersistentImage;
    public RawImage terminalImage;
    public Mask terminalImageMask;
    public Light terminalLight;
    public Canvas terminalUIScreen;
    public AudioSource terminalAudio;
    public AudioClip[] keyboardClips = new AudioClip[0];
    public Scrollbar scrollBarVertical;
    public CanvasGroup scrollBarCanvasGroup;
    public RenderTexture playerScreenTexHighRes;
    public Coroutine forceScrollbarCoroutine;

    private void Start()
    {
        screenText.onValueChanged += OnTextChanged;
        screenText.onSubmit += _ => OnSubmit();
    }

    // The readout at the top right shows the group's credits as they change.
    private void Update() { if (topRightText != null) topRightText.text = "$" + groupCredits; }

    /// <summary>What the player types adds to the text; the count of it is what OnSubmit reads.</summary>
    public void OnTextChanged(string newText)
    {
        if (modifyingText) return;
        textAdded = Mathf.Max(0, textAdded + newText.Length - currentText.Length);
        currentText = newText;
    }

    public void BeginUsingTerminal()
    {
        terminalInUse = true;
        PlayerControllerB player = GameNetworkManager.Instance?.localPlayerController;
        if (player != null) player.inTerminalMenu = true;
        LoadNewNode(terminalNodes.specialNodes[usedTerminalThisSession ? 13 : 1]);
        usedTerminalThisSession = true;
        screenText.ActivateInputField();
        Screen(true);
    }

    // The screen and its light are on while someone uses the terminal.
    private void Screen(bool on)
    {
        if (terminalUIScreen != null) terminalUIScreen.gameObject.SetActive(on);
        if (terminalLight != null) terminalLight.enabled = on;
    }

    /// <summary>
    /// The syncTerminalInUse argument is ignored here, so this stub only clears the local flags and
    /// hides the screen; the game's own Terminal uses that argument to decide whether to tell the
    /// other players that the terminal is free again.
    /// </summary>
    public void QuitTerminal(bool syncTerminalInUse = true)
    {
        terminalInUse = false;
        PlayerControllerB player = GameNetworkManager.Instance?.localPlayerController;
        if (player != null) player.inTerminalMenu = false;
        screenText.DeactivateInputField();
        Screen(false);
    }

    public IEnumerator forceScrollbarUp()
    {
        yield return null;
        if (scrollBarVertical != null) scrollBarVertical.value = 1f;
    }

    public void OnSubmit()
    {
        if (!terminalInUse) return;
        if (textAdded == 0) { screenText.ActivateInputField(); return; }
        TerminalNode node = ParsePlayerSentence();
        if (node == null) { LoadNewNode(terminalNodes.specialNodes[10]); return; }
        if (node.buyItemIndex != -1 || node.buyRerouteToMoon != -1 || node.shipUnlockableID != -1 || node.buyVehicleIndex != -1)
            LoadNewNodeIfAffordable(node);
        else LoadNewNode(node);
        screenText.ActivateInputField();
    }

    private static readonly Regex Punctuation = new Regex("[^a-z0-9 ]");

    private TerminalNode ParsePlayerSentence()
    {
        string typed = screenText.text.Substring(Mathf.Max(0, screenText.text.Length - textAdded));
        string sentence = Punctuation.Replace(typed.ToLowerInvariant(), " ");
        string[] words = sentence.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return null;

        // An answer the screen shown asks for: its own options come first, the amount asked for standing.
        if (currentNode != null && currentNode.overrideOptions)
            foreach (CompatibleNoun option in currentNode.terminalOptions)
                if (option?.noun != null && Matches(option.noun.word, words[0])) return option.result;

        playerDefinedAmount = 1;
        foreach (string word in words)
            if (int.TryParse(word, out int amount)) playerDefinedAmount = Mathf.Clamp(amount, 0, 10);

        TerminalNode special = Special(words, typed.Trim());
        if (special != null) return special;

        TerminalKeyword first = Keyword(words[0]);
        if (first == null) return null;
        if (first.isVerb)
        {
            if (words.Length < 2) return first.specialKeywordResult;
            foreach (CompatibleNoun pair in first.compatibleNouns ?? new CompatibleNoun[0])
                if (pair.noun != null && Matches(pair.noun.word, words[1])) return pair.result;
            return null;
        }
        if (first.defaultVerb != null)
            foreach (CompatibleNoun pair in first.defaultVerb.compatibleNouns)
                if (pair.noun == first) return pair.result;
        return first.specialKeywordResult;
    }

    private static bool Matches(string word, string typed) =>
        word == typed || typed.Length >= 3 && word != null && word.StartsWith(typed);

    private TerminalKeyword Keyword(string typed) =>
        terminalNodes.allKeywords.FirstOrDefault(keyword => keyword.word == typed)
        ?? terminalNodes.allKeywords.FirstOrDefault(keyword => Matches(keyword.word, typed));

    private TerminalNode Text(string shown) { var node = ScriptableObject.CreateInstance<TerminalNode>(); node.displayText = shown; node.name = "reply"; return node; }

    /// <summary>The words the game handles by hand: the radar's switch, ping and flash, transmit, and door codes.</summary>
    private TerminalNode Special(string[] words, string typed)
    {
        ManualCameraRenderer radar = StartOfRound.Instance != null ? StartOfRound.Instance.mapScreen : null;
        int Target(string name) => radar == null || name == null ? -1 : radar.radarTargets.FindIndex(target => target.name.ToLowerInvariant().StartsWith(name));
        switch (words[0])
        {
            case "switch" when radar != null:
                if (words.Length > 1 && Target(words[1]) >= 0) radar.SwitchRadarTargetAndSync(Target(words[1]));
                else if (words.Length > 1) return null;
                else radar.SwitchRadarTargetForward(true);
                return terminalNodes.specialNodes[20];
            case "ping" when radar != null && words.Length > 1:
                if (Target(words[1]) < 0) return null;
                radar.PingRadarBooster(Target(words[1]));
                return terminalNodes.specialNodes[21];
            case "flash" when radar != null && words.Length > 1:
                if (Target(words[1]) < 0) return null;
                radar.FlashRadarBooster(Target(words[1]));
                return terminalNodes.specialNodes[23];
            case "transmit":
                SignalTranslator translator = FindObjectOfType<SignalTranslator>();
                if (translator == null) return Text("You need a signal translator to transmit a message.\n\n");
                string message = typed.Length > 9 ? typed.Substring(9).Trim() : "";
                if (message.Length == 0) return terminalNodes.specialNodes[10];
                translator.LastMessage = message.Length > 10 ? message.Substring(0, 10) : message;
                return terminalNodes.specialNodes[22];
        }
        if (words.Length == 1 && words[0].Length == 2)
            foreach (TerminalAccessibleObject door in FindObjectsOfType<TerminalAccessibleObject>())
                if (door.objectCode == words[0])
                {
                    door.CallFunctionFromTerminal();
                    return Text("Code " + words[0].ToUpperInvariant() + " sent.\n\n");
                }
        return null;
    }

    public void LoadNewNode(TerminalNode node)
    {
        if (node == null) return;
        modifyingText = true;
        RunTerminalEvents(node);
        string text;
        if (node.clearPreviousText) text = "\n\n\n" + node.displayText;
        else
        {
            text = "\n\n" + screenText.text + "\n\n" + node.displayText;
            text = text.Substring(Mathf.Clamp(text.Length - 250 - node.displayText.Length, 0, text.Length));
        }
        screenText.text = TextPostProcess(text, node);
        currentText = screenText.text;
        textAdded = 0;
        modifyingText = false;
        if (node.displayTexture != null)
        {
            terminalImage.texture = node.displayTexture;
            terminalImage.enabled = true;
            if (node.persistentImage) displayingPersistentImage = node.displayTexture;
        }
        else if (displayingPersistentImage == null && terminalImage != null) terminalImage.enabled = false;
        currentNode = node;
    }

    private void RunTerminalEvents(TerminalNode node)
    {
        switch (node.terminalEvent)
        {
            case "switchCamera":
                Camera radar = StartOfRound.Instance?.mapScreen?.cam;
                displayingPersistentImage = displayingPersistentImage == null && radar != null ? radar.targetTexture : null;
                terminalImage.texture = displayingPersistentImage;
                terminalImage.enabled = displayingPersistentImage != null;
                break;
            case "ejectPlayers":
                StartOfRound.Instance?.ManuallyEjectPlayersServerRpc();
                break;
        }
    }

    public void LoadNewNodeIfAffordable(TerminalNode node)
    {
        StartOfRound round = StartOfRound.Instance;
        if (node.buyVehicleIndex != -1)
            totalCostOfItems = hasWarrantyTicket ? 0 : (int)(buyableVehicles[node.buyVehicleIndex].creditsWorth
                * (itemSalesPercentages[node.buyVehicleIndex + buyableItemsList.Length] / 100f));
        else if (node.buyItemIndex != -1 && node.buyItemIndex != -7)
            totalCostOfItems = (int)(buyableItemsList[node.buyItemIndex].creditsWorth * (itemSalesPercentages[node.buyItemIndex] / 100f) * playerDefinedAmount);
        else if (node.buyItemIndex == -7) totalCostOfItems = node.itemCost * playerDefinedAmount;
        else totalCostOfItems = node.itemCost;

        UnlockableItem unlockable = node.shipUnlockableID != -1 ? round.unlockablesList.unlockables[node.shipUnlockableID] : null;
        if (unlockable != null && unlockable.inStorage)
        {
            unlockable.inStorage = false;
            LoadNewNode(Text("Returned the " + unlockable.unlockableName + " from storage.\n\n"));
            return;
        }
        if (node.buyRerouteToMoon != -1 && (!round.inShipPhase || round.travellingToNewLevel))
        {
            LoadNewNode(terminalNodes.specialNodes[3]);
            return;
        }
        if (unlockable != null && unlockable.hasBeenUnlockedByPlayer && !unlockable.inStorage)
        {
            LoadNewNode(terminalNodes.specialNodes[4]);
            return;
        }
        if (groupCredits < totalCostOfItems)
        {
            LoadNewNode(terminalNodes.specialNodes[2]);
            return;
        }
        if (node.buyItemIndex != -1 && numberOfItemsInDropship + playerDefinedAmount > 12)
        {
            LoadNewNode(terminalNodes.specialNodes[5]);
            return;
        }
        if (!node.isConfirmationNode)
        {
            groupCredits -= totalCostOfItems;
            if (node.buyItemIndex >= 0) numberOfItemsInDropship += playerDefinedAmount;
            if (node.buyVehicleIndex != -1) hasWarrantyTicket = false;
            if (node.buyRerouteToMoon >= 0) round.ChangeLevel(node.buyRerouteToMoon);
            if (unlockable != null) World.Unlock(node.shipUnlockableID);
        }
        LoadNewNode(node);
    }

    public string TextPostProcess(string modifiedDisplayText, TerminalNode node)
    {
        StringBuilder text = new StringBuilder(modifiedDisplayText);
        StartOfRound round = StartOfRound.Instance;
        text.Replace("[playerCredits]", "$" + groupCredits);
        text.Replace("[totalCost]", "$" + totalCostOfItems);
        text.Replace("[variableAmount]", playerDefinedAmount.ToString());
        text.Replace("[numberOfItemsOnRoute]", numberOfItemsInDropship > 0 ? numberOfItemsInDropship + " purchased items on route." : "");
        if (round != null)
        {
            text.Replace("[companyBuyingPercent]", Mathf.RoundToInt(round.companyBuyingRate * 100f) + "%");
            foreach (SelectableLevel level in round.levels)
                text.Replace("[planetTime:" + level.levelID + "]", level.currentWeather == LevelWeatherType.None ? "" : "(" + level.currentWeather + ")");
        }
        if (modifiedDisplayText.Contains("[buyableItemsList]"))
            text.Replace("[buyableItemsList]", string.Join("\n", buyableItemsList.Select((item, index) =>
                "* " + item.itemName + "  //  Price: $" + (int)(item.creditsWorth * itemSalesPercentages[index] / 100f)
                + (itemSalesPercentages[index] < 100 ? "  (" + (100 - itemSalesPercentages[index]) + "% OFF!)" : ""))));
        if (modifiedDisplayText.Contains("[unlockablesSelectionList]"))
            text.Replace("[unlockablesSelectionList]", string.Join("\n", ShipDecorSelection.Select(decor => "* " + decor.creatureName + "  //  $" + decor.itemCost)));
        if (modifiedDisplayText.Contains("[unlockablesInStorage]"))
            text.Replace("[unlockablesInStorage]", string.Join("\n", round.unlockablesList.unlockables.Where(each => each.inStorage).Select(each => "* " + each.unlockableName)));
        if (modifiedDisplayText.Contains("[currentScannedEnemiesList]"))
            text.Replace("[currentScannedEnemiesList]", scannedEnemyIDs.Count == 0 ? "No data collected on wildlife. Scans are required."
                : string.Join("\n", scannedEnemyIDs.Select(id => enemyFiles[id].creatureName)));
        if (modifiedDisplayText.Contains("[currentUnlockedLogsList]"))
            text.Replace("[currentUnlockedLogsList]", string.Join("\n", unlockedStoryLogs.Select(id => logEntryFiles[id].creatureName)));
        if (modifiedDisplayText.Contains("[scanForItems]"))
        {
            bool inShip = round == null || round.inShipPhase;
            var scrap = FindObjectsOfType<GrabbableObject>().Where(item => item.itemProperties != null && item.itemProperties.isScrap
                && (inShip || !item.isInShipRoom)).ToList();
            text.Replace("[scanForItems]", "There are " + scrap.Count + " objects " + (inShip ? "inside the ship" : "outside the ship")
                + ", totalling at an approximate value of $" + scrap.Sum(item => item.scrapValue) + ".");
        }
        return text.ToString();
    }

    /// <summary>The decorations and suits on sale this quota: four or five of those not yet unlocked, chosen at random.</summary>
    public void RotateShipDecorSelection()
    {
        var offered = StartOfRound.Instance.unlockablesList.unlockables
            .Where(unlockable => unlockable.shopSelectionNode != null && !unlockable.alwaysInStock && !unlockable.hasBeenUnlockedByPlayer)
            .Select(unlockable => unlockable.shopSelectionNode).ToList();
        ShipDecorSelection.Clear();
        int count = UnityEngine.Random.Range(4, 6);
        while (ShipDecorSelection.Count < count && offered.Count > 0)
        {
            int pick = UnityEngine.Random.Range(0, offered.Count);
            ShipDecorSelection.Add(offered[pick]);
            offered.RemoveAt(pick);
        }
    }
}
