// Stand-in for DawnLib (XuXiaolan): its registries of moons and creatures, each under a namespaced key, the moons with
// tags. The game's own are registered under lethal_company, the moons tagged by their risk; other mods register their
// moons with Register.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using StandIns;

namespace Dawn
{
    public class NamespacedKey
    {
        public string Namespace { get; set; }
        public string Key { get; set; }
    }

    public class DawnMoonInfo
    {
        internal readonly List<NamespacedKey> Tags = new List<NamespacedKey>();
        public SelectableLevel Level { get; set; }
        public NamespacedKey Key { get; set; }
        public IEnumerable<NamespacedKey> AllTags() => Tags;
    }

    public class DawnEnemyInfo
    {
        public EnemyType EnemyType { get; set; }
        public NamespacedKey Key { get; set; }
    }

    public static class LethalContent
    {
        public static Dictionary<string, DawnMoonInfo> Moons;
        public static Dictionary<string, DawnEnemyInfo> Enemies;

        /// <summary>A moon of another mod, under its namespace, with its tags.</summary>
        public static void Register(SelectableLevel level, string space, params string[] tags)
        {
            var info = new DawnMoonInfo { Level = level, Key = new NamespacedKey { Namespace = space, Key = level.name } };
            info.Tags.AddRange(tags.Select(tag => new NamespacedKey { Namespace = space, Key = tag }));
            Moons[space + ":" + level.name] = info;
        }
    }

    [BepInPlugin("com.github.teamxiaolan.dawnlib", "DawnLib", "0.2.0")]
    public class DawnLibPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            LethalContent.Moons = new Dictionary<string, DawnMoonInfo>();
            LethalContent.Enemies = new Dictionary<string, DawnEnemyInfo>();
            Words.OnTerminal(this, terminal =>
            {
                foreach (SelectableLevel level in StartOfRound.Instance.levels)
                    LethalContent.Register(level, "lethal_company", "risk_" + level.riskLevel.ToLowerInvariant().Replace("+", "plus"));
                foreach (EnemyType enemy in StartOfRound.Instance.levels.SelectMany(level => level.Enemies.Concat(level.OutsideEnemies)).Select(spawn => spawn.enemyType).Distinct())
                    LethalContent.Enemies["lethal_company:" + enemy.name] = new DawnEnemyInfo { EnemyType = enemy, Key = new NamespacedKey { Namespace = "lethal_company", Key = enemy.name } };
            });
        }

        private void OnDestroy()
        {
            LethalContent.Moons = null;
            LethalContent.Enemies = null;
        }
    }
}
