// Stand-in for Lethal Company's own classes (Assembly-CSharp), Unity.Netcode, ES3 and InputUtils' ControllerGlyph:
// the fields and methods the plugin reads, calls or patches, under the game's names. The state changes plainly when
// a method is called; nothing is networked or rendered. The terminal's own logic is in Terminal.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameNetcodeStuff;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

public enum LevelWeatherType { None = -1, DustClouds, Rainy, Stormy, Foggy, Flooded, Eclipsed }

public class TerminalNode : ScriptableObject
{
    public string displayText = "";
    public bool clearPreviousText = true;
    public bool acceptAnything;
    public bool overrideOptions;
    public bool isConfirmationNode;
    public CompatibleNoun[] terminalOptions = new CompatibleNoun[0];
    public string terminalEvent = "";
    public int buyItemIndex = -1;
    public int buyVehicleIndex = -1;
    public int buyRerouteToMoon = -1;
    public int shipUnlockableID = -1;
    public bool buyUnlockable;
    public int itemCost;
    public int creatureFileID = -1;
    public string creatureName;
    public int storyLogFileID = -1;
    public int displayPlanetInfo = -1;
    public Texture displayTexture;
    public VideoClip displayVideo;
    public bool persistentImage;
}

public class TerminalKeyword : ScriptableObject
{
    public string word;
    public bool isVerb;
    public CompatibleNoun[] compatibleNouns;
    public TerminalNode specialKeywordResult;
    public TerminalKeyword defaultVerb;
}

[Serializable]
public class CompatibleNoun
{
    public TerminalKeyword noun;
    public TerminalNode result;
}

public class TerminalNodesList : ScriptableObject
{
    public TerminalKeyword[] allKeywords = new TerminalKeyword[0];
    public List<TerminalNode> specialNodes = new List<TerminalNode>();
    public List<TerminalNode> terminalNodes = new List<TerminalNode>();
}

public class SelectableLevel : ScriptableObject
{
    public string PlanetName;
    public string sceneName;
    public int levelID;
    public string riskLevel;
    public LevelWeatherType currentWeather = LevelWeatherType.None;
    public RandomWeatherWithVariables[] randomWeathers = new RandomWeatherWithVariables[0];
    public VideoClip videoReel;
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new List<SpawnableEnemyWithRarity>();
}

[Serializable]
public class RandomWeatherWithVariables
{
    public LevelWeatherType weatherType;
}

[Serializable]
public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public GameObject enemyPrefab;
    public float PowerLevel = 1f;
    public int MaxCount = 1;
    public bool canDie = true;
    public bool canBeStunned = true;
    public bool isDaytimeEnemy;
    public bool isOutsideEnemy;
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;
    public int enemyHP = 3;
    public bool isOutside;
    public bool isEnemyDead;
    public float stunNormalizedTimer;   // the stun left, running down with the frames' time
    private void Update() { if (stunNormalizedTimer > 0f) stunNormalizedTimer -= Time.deltaTime; }
}

public class ScanNodeProperties : MonoBehaviour
{
    public int creatureScanID = -1;
}

public class Item : ScriptableObject
{
    public string itemName;
    public int creditsWorth;
    public float weight = 1f;
    public bool isScrap;
    public int minValue, maxValue;
    public bool twoHanded;
    public bool disallowUtilitySlot;
    public Sprite itemIcon;
    public GameObject spawnPrefab;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isInShipRoom;
    public bool isInElevator;
    public bool isHeld;
    public bool isPocketed;
}

public class FlashlightItem : GrabbableObject { }
public class Shovel : GrabbableObject { }
public class KnifeItem : GrabbableObject { }
public class ShotgunItem : GrabbableObject { }
public class PatcherTool : GrabbableObject { }
public class GunAmmo : GrabbableObject { }
public class StunGrenadeItem : GrabbableObject { public bool hasExploded; public bool DestroyGrenade; }
public class JetpackItem : GrabbableObject { }
public class TetraChemicalItem : GrabbableObject { }
public class BeltBagItem : GrabbableObject { }
public class WalkieTalkie : GrabbableObject { }
public class BoomboxItem : GrabbableObject { }
public class BinocularsItem : GrabbableObject { }
public class LockPicker : GrabbableObject { }
public class SprayPaintItem : GrabbableObject { public bool isWeedKillerSprayBottle; }
public class ExtensionLadderItem : GrabbableObject { }
public class RemoteProp : GrabbableObject { }
public class RagdollGrabbableObject : GrabbableObject { }

public class RadarBoosterItem : GrabbableObject
{
    public bool radarEnabled = true;
    public float flashCooldown = -1f;
    public int Pings { get; private set; }
    public void Ping() => Pings++;
    public void Flash() => flashCooldown = 5f;
    private void Update() { if (flashCooldown >= 0f) flashCooldown -= Time.deltaTime; }
}

public class BuyableVehicle
{
    public string vehicleDisplayName;
    public int creditsWorth;
}

public class VehicleController : NetworkBehaviour
{
    public bool carDestroyed;
}

[Serializable]
public class UnlockableItem
{
    public string unlockableName;
    public int unlockableType;   // 0 a suit, 1 a ship object
    public bool alwaysInStock;
    public bool alreadyUnlocked;
    public bool hasBeenUnlockedByPlayer;
    public bool inStorage;
    public TerminalNode shopSelectionNode;
}

public class UnlockablesList : ScriptableObject
{
    public List<UnlockableItem> unlockables = new List<UnlockableItem>();
}

public class EndOfGameStats
{
    public int daysSpent;
    public int deaths;
}

public class TransformAndName
{
    public Transform transform;
    public string name;
    public bool isNonPlayer;
    public TransformAndName(Transform transform, string name, bool isNonPlayer) { this.transform = transform; this.name = name; this.isNonPlayer = isNonPlayer; }
}

public class ManualCameraRenderer : NetworkBehaviour
{
    public Camera cam;
    public Camera mapCamera;
    public int targetTransformIndex;
    public List<TransformAndName> radarTargets = new List<TransformAndName>();

    public void SwitchRadarTargetAndSync(int index)
    {
        if (radarTargets.Count == 0) return;
        targetTransformIndex = ((index % radarTargets.Count) + radarTargets.Count) % radarTargets.Count;
    }

    public void SwitchRadarTargetForward(bool callRPC) => SwitchRadarTargetAndSync(targetTransformIndex + 1);

    private RadarBoosterItem Booster(int index) =>
        index >= 0 && index < radarTargets.Count && radarTargets[index].isNonPlayer ? radarTargets[index].transform.GetComponent<RadarBoosterItem>() : null;

    public void PingRadarBooster(int playerNum) => Booster(playerNum)?.Ping();
    public void FlashRadarBooster(int playerNum) { RadarBoosterItem booster = Booster(playerNum); if (booster != null && booster.flashCooldown < 0) booster.Flash(); }
}

public class InteractTrigger : MonoBehaviour
{
    public bool interactable = true;
    public InteractEvent onInteract = new InteractEvent();
}

[Serializable]
public class InteractEvent : UnityEvent<PlayerControllerB> { }

public class StartMatchLever : NetworkBehaviour
{
    public InteractTrigger triggerScript;
    public void LeverAnimation() { }
    public void PullLever()
    {
        StartOfRound round = StartOfRound.Instance;
        if (round.inShipPhase) round.StartGame();
        else if (round.shipHasLanded) round.ShipLeave();
    }
}

public class ShipTeleporter : NetworkBehaviour
{
    public bool isInverseTeleporter;
    public InteractTrigger buttonTrigger;
    public int Teleports { get; private set; }
    private float charging;
    private void Awake() { }
    public void PressTeleportButtonOnLocalClient()
    {
        if (buttonTrigger != null && !buttonTrigger.interactable) return;
        Teleports++;
        if (buttonTrigger != null) buttonTrigger.interactable = false;   // charging: 10 seconds, the inverse one 210
        charging = isInverseTeleporter ? 210f : 10f;
    }
    private void Update()
    {
        if (buttonTrigger != null && !buttonTrigger.interactable && (charging -= Time.deltaTime) <= 0) buttonTrigger.interactable = true;
    }
}

public class ShipLights : NetworkBehaviour
{
    public bool areLightsOn = true;
    public void ToggleShipLights() => areLightsOn = !areLightsOn;
}

public class SignalTranslator : NetworkBehaviour
{
    public string LastMessage { get; set; }
}

public class TerminalAccessibleObject : NetworkBehaviour
{
    public string objectCode;
    public bool isDoorOpen;
    public void CallFunctionFromTerminal() => isDoorOpen = !isDoorOpen;
}

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance { get; set; }
    public SelectableLevel[] levels = new SelectableLevel[0];
    public SelectableLevel currentLevel;
    public bool inShipPhase = true;
    public bool shipHasLanded;
    public bool shipIsLeaving;
    public bool travellingToNewLevel;
    public bool hangarDoorsClosed = true;
    /// <summary>
    /// A fixed seed, which StartGame leaves unchanged; the game draws a new random seed for each
    /// round.
    /// </summary>
    public int randomMapSeed = 4242;
    public float companyBuyingRate = 0.3f;
    public ManualCameraRenderer mapScreen;
    public UnlockablesList unlockablesList;
    public EndOfGameStats gameStats = new EndOfGameStats();
    public ShipLights shipRoomLights;
    public bool EjectedCrew { get; private set; }

    private void Awake() => Instance = this;

    public void ChangeLevel(int levelID)
    {
        currentLevel = levels[levelID];
    }

    public void StartGame()
    {
        inShipPhase = false;
        shipHasLanded = true;
        hangarDoorsClosed = false;
        if (TimeOfDay.Instance != null) TimeOfDay.Instance.normalizedTimeOfDay = 0f;
        RoundManager.Instance?.SpawnEnemies(currentLevel);
    }

    public void ShipLeave()
    {
        shipHasLanded = false;
        inShipPhase = true;
        hangarDoorsClosed = true;
        gameStats.daysSpent++;
        if (TimeOfDay.Instance != null) TimeOfDay.Instance.daysUntilDeadline--;
        RoundManager.Instance?.DespawnEnemies();
        GameNetworkManager.Instance?.SaveGame();   // back in orbit at the end of the day
    }

    public void ManuallyEjectPlayersServerRpc() => EjectedCrew = true;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance { get; set; }
    public List<EnemyAI> SpawnedEnemies = new List<EnemyAI>();
    public Transform spawnedScrapContainer;
    private void Awake() => Instance = this;

    /// <summary>One of each creature the moon lists, inside for its Enemies and outside for the rest.</summary>
    public void SpawnEnemies(SelectableLevel level)
    {
        if (spawnedScrapContainer != null) spawnedScrapContainer.gameObject.SetActive(true);
        if (level == null) return;
        foreach (var (list, outside) in new[] { (level.Enemies, false), (level.OutsideEnemies, true), (level.DaytimeEnemies, true) })
            foreach (SpawnableEnemyWithRarity spawnable in list)
            {
                if (spawnable.enemyType == null || spawnable.rarity <= 0) continue;
                var enemy = new GameObject(spawnable.enemyType.enemyName).AddComponent<EnemyAI>();
                enemy.enemyType = spawnable.enemyType;
                enemy.isOutside = outside;
                SpawnedEnemies.Add(enemy);
            }
    }

    public void DespawnEnemies()
    {
        if (spawnedScrapContainer != null) spawnedScrapContainer.gameObject.SetActive(false);
        foreach (EnemyAI enemy in SpawnedEnemies) UnityEngine.Object.Destroy(enemy.gameObject);
        SpawnedEnemies.Clear();
    }
}

public class TimeOfDay : NetworkBehaviour
{
    public static TimeOfDay Instance { get; set; }
    public int profitQuota = 130;
    public int quotaFulfilled;
    public int timesFulfilledQuota;
    public int daysUntilDeadline = 3;
    public float normalizedTimeOfDay;
    public int numberOfHours = 18;
    private void Awake() => Instance = this;

    // While landed, the day's time passes: an hour is 100 seconds.
    private void Update()
    {
        if (StartOfRound.Instance != null && StartOfRound.Instance.shipHasLanded)
            normalizedTimeOfDay = Mathf.Min(1f, normalizedTimeOfDay + Time.deltaTime / (100f * numberOfHours));
    }
}

public class GameNetworkManager : MonoBehaviour
{
    public static GameNetworkManager Instance { get; set; }
    public PlayerControllerB localPlayerController;
    public string currentSaveFileName = "LCSaveFile1";
    public bool isHostingGame = true;
    private void Awake() => Instance = this;
    /// <summary>The host's game is saved: the group's credits, under GroupCredits in the save file.</summary>
    public void SaveGame()
    {
        // Only the credits are written; the game's SaveGame also writes the quota, the deadline,
        // the ship's objects and more.
        Terminal terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
        if (isHostingGame && terminal != null) ES3.Save("GroupCredits", terminal.groupCredits, currentSaveFileName);
    }
    /// <summary>
    /// Does nothing here; in the game it ends the session and goes back to the main menu.
    /// </summary>
    public void Disconnect() { }
}

public class HUDManager : MonoBehaviour
{
    public static HUDManager Instance { get; set; }
    public RawImage playerScreenTexture;
    private void Awake() => Instance = this;
}

/// <summary>Easy Save 3: keys kept in a file per save, under the folder the host gives.</summary>
public static class ES3
{
    /// <summary>
    /// Easy Save 3 keeps its files under Application.persistentDataPath by default; here they go
    /// under this folder, which is the temp directory until the host sets one.
    /// </summary>
    public static string Folder { get; set; } = Path.GetTempPath();
    private static string PathOf(string file) => Path.Combine(Folder, file + ".es3.txt");
    private static Dictionary<string, string> Read(string file)
    {
        var read = new Dictionary<string, string>();
        if (File.Exists(PathOf(file)))
            foreach (string line in File.ReadAllLines(PathOf(file)))
            {
                int split = line.IndexOf('=');
                if (split > 0) read[line.Substring(0, split)] = line.Substring(split + 1);
            }
        return read;
    }
    public static void Save<T>(string key, T value, string filePath)
    {
        var all = Read(filePath);
        // The value is kept as a key=value line of Convert.ToString's text, so Load gets back only
        // what Convert.ChangeType can parse, not ES3's serialized objects.
        all[key] = Convert.ToString(value);
        Directory.CreateDirectory(Folder);
        File.WriteAllLines(PathOf(filePath), all.Select(pair => pair.Key + "=" + pair.Value));
    }
    public static T Load<T>(string key, string filePath, T defaultValue) =>
        Read(filePath).TryGetValue(key, out string text) ? (T)Convert.ChangeType(text, typeof(T)) : defaultValue;
    public static bool KeyExists(string key, string filePath) => Read(filePath).ContainsKey(key);
    public static void DeleteFile(string filePath) => File.Delete(PathOf(filePath));
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        public string playerUsername = "Player";
        public Camera gameplayCamera;
        public bool inTerminalMenu;
        public bool isPlayerControlled = true;
        public bool isPlayerDead;
        public Scrollbar terminalScrollVertical;
        public Vector2 LookedBy { get; set; }

        /// <summary>An item put down: in the ship's room and on the elevator, or not.</summary>
        public void SetItemInElevator(bool droppedInShipRoom, bool droppedInElevator, GrabbableObject gObject)
        {
            gObject.isInShipRoom = droppedInShipRoom;
            gObject.isInElevator = droppedInElevator;
        }

        /// <summary>Turns the camera by the mouse's movement, as the game's look input does each frame.</summary>
        public void PlayerLookInput()
        {
            UnityEngine.InputSystem.Mouse mouse = UnityEngine.InputSystem.Mouse.current;
            if (mouse != null) LookedBy += mouse.delta.ReadValue();
        }

        /// <summary>The wheel: at the terminal, its text scrolls a third of the page a notch.</summary>
        public void ScrollMouse_performed(UnityEngine.InputSystem.InputAction.CallbackContext context)
        {
            if (!inTerminalMenu || terminalScrollVertical == null) return;
            terminalScrollVertical.value = Mathf.Clamp01(terminalScrollVertical.value + context.ReadValue<float>() / 3f);
        }

        private void Update()
        {
            PlayerLookInput();
            UnityEngine.InputSystem.Mouse mouse = UnityEngine.InputSystem.Mouse.current;
            float wheel = mouse != null ? mouse.scroll.ReadValue().y : 0f;
            if (wheel != 0f) ScrollMouse_performed(new UnityEngine.InputSystem.InputAction.CallbackContext { Value = Mathf.Sign(wheel) });
        }
    }
}

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// When the object has no NetworkObject, one is added to it here; Netcode for GameObjects
        /// looks for one on the object or its parents and never creates one.
        /// </summary>
        public NetworkObject NetworkObject => GetComponent<NetworkObject>() ?? gameObject.AddComponent<NetworkObject>();
        public ulong NetworkObjectId => NetworkObject.NetworkObjectId;
    }

    public class NetworkObject : MonoBehaviour
    {
        private static ulong next = 1;
        /// <summary>
        /// Ids come from a counter as each component is created, and IsSpawned is true whenever the
        /// object is active. In Netcode, the id is given and IsSpawned becomes true only when the
        /// object is spawned on the network.
        /// </summary>
        public ulong NetworkObjectId { get; } = next++;
        public bool IsSpawned => gameObject.activeInHierarchy;
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; set; }
        /// <summary>
        /// True unless set otherwise; in Netcode it is true only once the manager has started as a
        /// server or host.
        /// </summary>
        public bool IsServer { get; set; } = true;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T>
    {
        /// <summary>
        /// Listeners are Action&lt;T&gt; rather than UnityAction&lt;T&gt;, and none can be removed
        /// or set in the inspector, unlike Unity's UnityEvent&lt;T&gt;.
        /// </summary>
        private readonly List<Action<T>> listeners = new List<Action<T>>();
        public void AddListener(Action<T> listener) => listeners.Add(listener);
        public void Invoke(T argument) { foreach (var listener in listeners.ToList()) listener(argument); }
    }
}

namespace LethalCompanyInputUtils.Glyphs
{
    /// <summary>InputUtils' set of controller icons: a sprite per control path.</summary>
    public class ControllerGlyph : ScriptableObject
    {
        private static ControllerGlyph best;
        private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
        public Sprite this[string controlPath] => sprites.TryGetValue(controlPath, out Sprite sprite) ? sprite : null;
        public static ControllerGlyph GetBestMatching() => best;

        /// <summary>The icons of the pad plugged in, drawn on a sheet, as InputUtils loads them.</summary>
        public static void Load(params string[] controlPaths)
        {
            best = CreateInstance<ControllerGlyph>();
            var sheet = new Texture2D(32 * controlPaths.Length, 32);
            for (int i = 0; i < controlPaths.Length; i++)
                best.sprites[controlPaths[i]] = Sprite.Create(sheet, new Rect(32 * i, 0, 32, 32), new Vector2(0.5f, 0.5f));
        }
    }
}

namespace UnityEngine.EventSystems
{
    // The plugin names this namespace (LguContracts.cs) and uses nothing in it.
    public class EventSystem : MonoBehaviour { }
}
