// Stand-in for LethalLevelLoader (IAmBatby): the game's moons and creatures as extended content, and moons of other mods
// loaded from the bundles in BepInEx/plugins/<Team>-<Mod>/. A bundle here is a text file, `*.lethalbundle`, of
// `key: value` lines (name, risk, price, tags, hidden, locked, author, creature); each becomes a moon of the terminal,
// with the creature living there.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using StandIns;

namespace LethalLevelLoader
{
    public enum ContentType { Vanilla, Custom }

    public class ContentTag
    {
        public string contentTagName;
    }

    public class ExtendedMod
    {
        public string ModName { get; set; }
        public string AuthorName { get; set; }
    }

    public class ExtendedContent
    {
        public ContentType ContentType { get; set; }
        public ExtendedMod ExtendedMod { get; set; }
        public string AuthorName => ExtendedMod?.AuthorName;
        public string ModName => ExtendedMod?.ModName;
    }

    public class ExtendedLevel : ExtendedContent
    {
        public SelectableLevel SelectableLevel { get; set; }
        public bool IsRouteHidden { get; set; }
        public bool IsRouteLocked { get; set; }
        public List<ContentTag> ContentTags { get; } = new List<ContentTag>();
    }

    public class ExtendedEnemyType : ExtendedContent
    {
        public EnemyType EnemyType { get; set; }
    }

    public class AssetBundleInfo
    {
        public string AssetBundleFilePath { get; set; }
    }

    public class AssetBundleGroup
    {
        public List<AssetBundleInfo> assetBundleInfos = new List<AssetBundleInfo>();
    }

    public static class PatchedContent
    {
        internal static LethalLevelLoaderPlugin Loaded;
        internal static readonly List<ExtendedLevel> Levels = new List<ExtendedLevel>();
        internal static readonly List<ExtendedEnemyType> Enemies = new List<ExtendedEnemyType>();

        /// <summary>None while LethalLevelLoader is not running.</summary>
        public static List<ExtendedLevel> ExtendedLevels => Loaded != null ? Levels : null;
        public static List<ExtendedEnemyType> ExtendedEnemyTypes => Loaded != null ? Enemies : null;
    }

    public static class LethalBundleManager
    {
        /// <summary>The bundles each mod came in.</summary>
        public static IDictionary obtainedExtendedModsDict = new Dictionary<AssetBundleGroup, List<ExtendedMod>>();
    }

    [BepInPlugin("imabatby.lethallevelloader", "LethalLevelLoader", "1.4.0")]
    public class LethalLevelLoaderPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            PatchedContent.Loaded = this;
            Words.OnTerminal(this, Load);
        }

        private static void Load(Terminal terminal)
        {
            var game = new ExtendedMod { ModName = "Lethal Company", AuthorName = "Zeekerss" };
            PatchedContent.Levels.Clear();
            PatchedContent.Enemies.Clear();
            LethalBundleManager.obtainedExtendedModsDict.Clear();
            foreach (SelectableLevel level in StartOfRound.Instance.levels)
                PatchedContent.Levels.Add(new ExtendedLevel { SelectableLevel = level, ContentType = ContentType.Vanilla, ExtendedMod = game,
                    IsRouteHidden = !terminal.moonsCatalogueList.Contains(level) });
            foreach (EnemyType enemy in StartOfRound.Instance.levels.SelectMany(level => level.Enemies.Concat(level.OutsideEnemies)).Select(spawn => spawn.enemyType).Distinct())
                PatchedContent.Enemies.Add(new ExtendedEnemyType { EnemyType = enemy, ContentType = ContentType.Vanilla, ExtendedMod = game });
            if (!Directory.Exists(Paths.PluginPath)) return;
            foreach (string file in Directory.GetFiles(Paths.PluginPath, "*.lethalbundle", SearchOption.AllDirectories).OrderBy(file => file))
                Bundle(terminal, file);
        }

        private static void Bundle(Terminal terminal, string file)
        {
            // Reads the bundle as plain text, splitting each line at its first colon and
            // lowercasing the key, whereas LethalLevelLoader itself loads each .lethalbundle as a
            // Unity asset bundle.
            Dictionary<string, string> read = File.ReadAllLines(file).Where(line => line.Contains(':'))
                .ToDictionary(line => line.Substring(0, line.IndexOf(':')).Trim().ToLowerInvariant(), line => line.Substring(line.IndexOf(':') + 1).Trim());
            if (!read.TryGetValue("name", out string name)) return;
            string folder = Path.GetFileName(Path.GetDirectoryName(file));
            var mod = new ExtendedMod { ModName = folder.Substring(folder.IndexOf('-') + 1), AuthorName = read.TryGetValue("author", out string author) ? author : "Unknown" };
            int.TryParse(read.TryGetValue("price", out string price) ? price : "0", out int cost);
            bool hidden = read.TryGetValue("hidden", out string hiding) && hiding == "true";
            string noun = new string(name.ToLowerInvariant().Where(char.IsLetter).ToArray());
            SelectableLevel level = World.AddMoon(terminal, StartOfRound.Instance.levels.Length + 100 + " " + name, noun, name + "Level",
                read.TryGetValue("risk", out string risk) ? risk : "C", cost, LevelWeatherType.None, !hidden);
            var extended = new ExtendedLevel
            {
                SelectableLevel = level, ContentType = ContentType.Custom, ExtendedMod = mod,
                IsRouteHidden = hidden,
                IsRouteLocked = read.TryGetValue("locked", out string locked) && locked == "true",
            };
            foreach (string tag in (read.TryGetValue("tags", out string tags) ? tags : "").Split(',').Where(tag => tag.Trim().Length > 0))
                extended.ContentTags.Add(new ContentTag { contentTagName = tag.Trim() });
            PatchedContent.Levels.Add(extended);
            if (read.TryGetValue("creature", out string creature))
                PatchedContent.Enemies.Add(new ExtendedEnemyType { ContentType = ContentType.Custom, ExtendedMod = mod,
                    EnemyType = World.AddCreature(terminal, creature, new string(creature.ToLowerInvariant().Where(char.IsLetter).ToArray()), false, 2, 5, level) });
            var group = new AssetBundleGroup();
            group.assetBundleInfos.Add(new AssetBundleInfo { AssetBundleFilePath = file });
            LethalBundleManager.obtainedExtendedModsDict[group] = new List<ExtendedMod> { mod };
        }
    }
}
