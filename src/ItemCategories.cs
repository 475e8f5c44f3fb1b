/*
 * Sorts store items into groups for the terminal. Group names, keywords and hand-named items come
 * from fifteen Settings slots, which ReadConfig reads lazily once until ClearCache. Of resolves
 * each Item once and caches the group. Class-, member- and inheritance-based guesses produce
 * builtin labels that Named maps to whatever the user called that slot, so renaming a slot carries
 * them along and blanking it disables them. Keyword matches and named items return the configured
 * name directly. SlotOrder and Order give the listing order, with OTHER appended.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ClickableTerminal
{
    // The groups the store's items are sorted into.
    //
    // Which group an item falls under is, in order: the group whose Settings entry names the item; the
    // kind of object it is, read from the game's own classes; the words its name or its class's name
    // carries; the members its class declares; and last a game class it derives from.
    internal static class ItemCategories
    {
        /// <summary>
        /// Fallback group when every step finds nothing; Order always appends it last.
        /// </summary>
        internal const string Other = "OTHER";

        /// <summary>
        /// Builtin labels by slot index; the last two of the fifteen slots have none, so
        /// DefaultName gives "" for them.
        /// </summary>
        private static readonly string[] Builtin =
        {
            "LIGHTING", "MELEE", "FIREARMS", "TOOL GUNS", "AMMO", "TACTICAL", "HAZARD CONTROL",
            "MOBILITY", "MEDICAL", "STORAGE", "COMMS", "SENSORS", "UTILITY"
        };

        internal const int Slots = 15;

        // The game's own item classes, each with its group.
        private static readonly Tuple<string, Type[]>[] TypeMap =
        {
            Tuple.Create("LIGHTING", new[] { typeof(FlashlightItem) }),
            Tuple.Create("MELEE", new[] { typeof(Shovel), typeof(KnifeItem) }),
            Tuple.Create("FIREARMS", new[] { typeof(ShotgunItem) }),
            Tuple.Create("TOOL GUNS", new[] { typeof(PatcherTool) }),
            Tuple.Create("AMMO", new[] { typeof(GunAmmo) }),
            Tuple.Create("TACTICAL", new[] { typeof(StunGrenadeItem) }),
            Tuple.Create("MOBILITY", new[] { typeof(JetpackItem), typeof(TetraChemicalItem) }),
            Tuple.Create("STORAGE", new[] { typeof(BeltBagItem) }),
            Tuple.Create("COMMS", new[] { typeof(WalkieTalkie), typeof(BoomboxItem) }),
            Tuple.Create("SENSORS", new[] { typeof(RadarBoosterItem), typeof(BinocularsItem) }),
            Tuple.Create("UTILITY", new[] { typeof(LockPicker), typeof(SprayPaintItem), typeof(ExtensionLadderItem), typeof(RemoteProp) })
        };

        /// <summary>
        /// Default keyword text per builtin group, offered through DefaultWords. Matching uses the
        /// configured keywords, not this table. Entries are lowercase with no spaces because names
        /// are compared after Squash.
        /// </summary>
        private static readonly Tuple<string, string[]>[] DefaultKeywords =
        {
            Tuple.Create("LIGHTING", new[] { "flashlight", "handlamp", "lamp", "lantern", "glowstick", "candle", "headlight", "floodlight", "spotlight", "lightbulb", "luminous", "light" }),

            Tuple.Create("MELEE", new[] { "sledgehammer", "sledge", "hammer", "sword", "axe", "blade", "knife", "machete", "club", "crowbar", "rapier", "spear", "scythe", "katana", "shovel", "cleaver", "dagger", "mace", "wrench", "chainsaw", "sickle", "halberd", "baseballbat", "nightstick", "tomahawk", "hatchet", "kukri", "glaive", "saber", "knuckle", "melee" }),

            Tuple.Create("FIREARMS", new[] { "rocketlauncher", "assaultrifle", "boltaction", "rifle", "pistol", "revolver", "shotgun", "launcher", "carbine", "sniper", "musket", "blaster", "cannon", "bazooka", "crossbow", "flamethrower", "minigun", "magnum", "handgun", "firearm", "gun" }),

            Tuple.Create("TOOL GUNS", new[] { "zappinator", "flaregun", "zapgun", "tazergun", "tasergun", "nailgun", "gluegun", "watergun", "tranquilizer", "blowtorch", "welder", "taser", "tazer" }),

            Tuple.Create("AMMO", new[] { "shotgunshell", "caliberround", "fuelcanister", "fueltank", "cartridge", "buckshot", "magazine", "missile", "rocket", "caliber", "bullet", "flare", "shell", "slug", "fuel", "ammo" }),

            Tuple.Create("TACTICAL", new[] { "stungrenade", "flashbang", "smokebomb", "grenade", "explosive", "dynamite", "molotov", "decoy", "landmine", "bomb" }),

            Tuple.Create("HAZARD CONTROL", new[] { "weedkiller", "insecticide", "pesticide", "herbicide", "repellent", "deterrent", "exterminat", "snaptrap", "gluetrap", "rattrap", "catfood", "poison", "begone", "deroot", "reaper", "burner", "antidote", "bait", "trap" }),

            Tuple.Create("MOBILITY", new[] { "autoinjector", "adrenaline", "parachute", "hookshot", "jetwings", "stimulant", "jetpack", "grapple", "zipline", "inhalant", "injector", "glider", "boots", "tzp" }),

            Tuple.Create("MEDICAL", new[] { "defibrillator", "medicalkit", "painkiller", "antiseptic", "healthpack", "stimpack", "firstaid", "bandage", "medical", "medkit", "syringe", "gauze", "morphine", "epinephrine", "antibiotic" }),

            Tuple.Create("STORAGE", new[] { "utilitybelt", "storingunit", "storageunit", "scrapsack", "backpack", "beltbag", "container", "cupboard", "satchel", "storage", "locker", "pouch", "crate", "chest", "sack" }),

            Tuple.Create("COMMS", new[] { "tuningcylinder", "talkiewalker", "walkietalkie", "transmitter", "microphone", "megaphone", "intercom", "boombox", "receiver", "headset", "jukebox", "speaker", "walkie", "pinger", "radio" }),

            Tuple.Create("SENSORS", new[] { "strangedevice", "radarbooster", "remoteradar", "nightvision", "binocular", "detector", "recorder", "monocle", "scanpad", "scanner", "compass", "thermal", "geiger", "camera", "sonar", "radar", "meter", "scan" }),

            Tuple.Create("UTILITY", new[] { "instructionmanual", "extensionladder", "utilitypylon", "hackingtool", "screwdriver", "spraypaint", "ducttape", "lockpick", "keycard", "toolbox", "manual", "pylon", "ladder", "remote", "paint" })
        };

        // Words in the fields and properties a class declares, for an item that neither its class nor
        // its name places.
        private static readonly Tuple<string, string[]>[] MemberSignatures =
        {
            Tuple.Create("FIREARMS", new[] { "magazine", "reload", "muzzle", "recoil", "barrel", "bullet", "firerate", "firetime", "fireclip", "firemode", "safety", "chamber" }),
            Tuple.Create("MELEE", new[] { "reelingup", "hitforce", "objectshitby", "swing", "slash", "stab", "melee" }),
            Tuple.Create("LIGHTING", new[] { "bulb", "lamp", "flashlight", "lumin", "glow" }),
            Tuple.Create("AMMO", new[] { "ammotype", "shellsloaded" }),
            Tuple.Create("MOBILITY", new[] { "teleport", "savedlocation", "warppoint" })
        };

        /// <summary>
        /// Configured name per slot, upper-cased, with "" for a blank slot; null until ReadConfig
        /// runs.
        /// </summary>
        private static string[] names;
        /// <summary>
        /// One entry per non-blank slot in slot order; its order breaks ties in KeywordMatch. A
        /// null value marks the config as unread.
        /// </summary>
        private static List<Tuple<string, string[]>> keywords;
        /// <summary>
        /// Squashed item name to configured group name.
        /// </summary>
        private static Dictionary<string, string> named;
        /// <summary>
        /// Keyed by the Item object and kept until ClearCache.
        /// </summary>
        private static readonly Dictionary<Item, string> Cache = new Dictionary<Item, string>();

        // Thrown away when the config files are re-read, so that an edited keyword shows up at once.
        internal static void ClearCache()
        {
            Cache.Clear();
            // Setting keywords back to null is what makes ReadConfig read again. The cache must go
            // too, since its groups came from the old settings.
            keywords = null;
            named = null;
            names = null;
        }
        /// <summary>
        /// Slots past the builtin list give "", which marks a slot as unused.
        /// </summary>
        internal static string DefaultName(int slot) { return slot < Builtin.Length ? Builtin[slot] : ""; }

        internal static string DefaultWords(int slot)
        {
            string category = DefaultName(slot);
            // The comma-separated default keywords for a slot's builtin group, or "" for a slot
            // without one.
            return string.Join(", ", DefaultKeywords.FirstOrDefault(entry => entry.Item1 == category)?.Item2 ?? new string[0]);
        }

        internal static string DefaultItems(int slot)
        {
            // Default item names the config offers per slot, for items no other rule places where
            // the shipped settings want them.
            switch (DefaultName(slot))
            {
                case "FIREARMS": return "Karma-1";
                case "MOBILITY": return "Hoverboard";
                case "STORAGE": return "Storing Unit";
                case "UTILITY": return "Ducky Tube";
                default: return "";
            }
        }

        // The slots in the configured order, followed by any the setting left out.
        internal static List<int> SlotOrder()
        {
            var result = new List<int>();
            foreach (string token in (Settings.CategoryOrder?.Value ?? "").Split(','))
                if (int.TryParse(token.Trim(), out int number) && number >= 1 && number <= Slots && !result.Contains(number - 1)) result.Add(number - 1);
            // The remaining slots follow in index order, so the result is always a full ordering
            // of all fifteen.
            for (int slot = 0; slot < Slots; slot++) if (!result.Contains(slot)) result.Add(slot);
            return result;
        }

        // The categories in the order the terminal lists them, with OTHER last.
        internal static IEnumerable<string> Order()
        {
            ReadConfig();
            // Blank slots are dropped, and Distinct removes a later slot that reuses an earlier
            // name.
            return SlotOrder().Select(slot => names[slot]).Where(name => name.Length > 0).Distinct().Concat(new[] { Other });
        }

        private static string Named(string builtin)
        {
            if (builtin == null) return null;
            int slot = Array.IndexOf(Builtin, builtin);
            // With slot 0 renamed "LIGHTS", a flashlight's builtin "LIGHTING" becomes "LIGHTS". A
            // blanked slot gives null, so Resolve moves on to its next step.
            return slot >= 0 && names[slot].Length > 0 ? names[slot] : null;
        }

        private static void ReadConfig()
        {
            if (keywords != null) return;
            keywords = new List<Tuple<string, string[]>>();
            named = new Dictionary<string, string>();
            names = new string[Slots];
            for (int slot = 0; slot < Slots; slot++)
            {
                // Names are trimmed and upper-cased, so "lighting " and "LIGHTING" are the same
                // group.
                string name = (Settings.CategoryName[slot]?.Value ?? "").Trim().ToUpperInvariant();
                names[slot] = name;
                if (name.Length == 0) continue;
                // Keywords are squashed the same way as the names they are matched against; empty
                // entries are dropped.
                keywords.Add(Tuple.Create(name, (Settings.CategoryKeywords[slot]?.Value ?? "").Split(',').Select(Squash).Where(word => word.Length > 0).ToArray()));
                foreach (string itemName in (Settings.CategoryItems[slot]?.Value ?? "").Split(',').Select(Squash).Where(entry => entry.Length > 0))
                    named[itemName] = name;
            }
        }

        // The group an item falls under, worked out once per item.
        internal static string Of(Item item)
        {
            // A null item is neither resolved nor cached.
            if (item == null) return Other;
            string category;
            if (!Cache.TryGetValue(item, out category)) Cache[item] = category = Resolve(item);
            return category;
        }

        private static string Resolve(Item item)
        {
            ReadConfig();
            // A hand-named item beats every other rule.
            if (named.TryGetValue(Squash(item.itemName), out string assigned)) return assigned;

            GrabbableObject script = null;
            // If the prefab cannot be searched, script stays null and the class- and member-based
            // steps all yield null.
            try { script = item.spawnPrefab != null ? item.spawnPrefab.GetComponent<GrabbableObject>() : null; }
            catch (Exception) { }
            // Each step that returns null passes to the next. The item's display name is tried
            // before its class name, and inheritance is tried only after member signatures.
            return Named(ExactType(script)) ?? KeywordMatch(item.itemName)
                ?? KeywordMatch(script != null ? script.GetType().Name : null)
                ?? Named(Signature(script)) ?? Named(InheritedType(script)) ?? Other;
        }

        private static string ExactType(GrabbableObject script)
        {
            if (script == null) return null;
            var spray = script as SprayPaintItem;
            // A weed-killer bottle is a SprayPaintItem, which TypeMap would put under UTILITY, so
            // it is checked first.
            if (spray != null && spray.isWeedKillerSprayBottle) return "HAZARD CONTROL";
            Type type = script.GetType();
            // Only an exact class match counts here; subclasses are left to InheritedType at the
            // end of the chain.
            return TypeMap.FirstOrDefault(entry => entry.Item2.Contains(type))?.Item1;
        }

        // For an object of a subclass of one of the listed classes, where exact equality failed.
        private static string InheritedType(GrabbableObject script)
        {
            // The first TypeMap entry, in table order, whose class the object derives from.
            return script == null ? null : TypeMap.FirstOrDefault(entry => entry.Item2.Any(type => type.IsInstanceOfType(script)))?.Item1;
        }

        private static string KeywordMatch(string text)
        {
            string name = Squash(text);
            if (name.Length == 0) return null;
            string found = null;
            int longest = 0;
            // Every configured keyword is checked. "shotgunshell" contains "shotgun", "shell" and
            // "shotgunshell"; the default lists give AMMO, because "shotgunshell" is the longest.
            // Equal lengths keep the earlier slot, since the test is strictly greater.
            foreach (var entry in keywords)                         // the longest matching keyword wins
                foreach (string word in entry.Item2)
                    if (word.Length > longest && name.Contains(word)) { longest = word.Length; found = entry.Item1; }
            return found;
        }

        private static string Signature(GrabbableObject script)
        {
            if (script == null) return null;
            var members = new List<string>();
            try
            {
                // Walks from the object's class up to, but not including, GrabbableObject, so
                // members every item inherits never count.
                for (Type type = script.GetType(); type != null && type != typeof(GrabbableObject); type = type.BaseType)
                {
                    members.AddRange(type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly).Select(field => Squash(field.Name)));
                    members.AddRange(type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.DeclaredOnly).Select(property => Squash(property.Name)));
                }
            }
            catch (Exception) { return null; }

            string found = null;
            // A group needs at least two of its words. A class with fields "magazine" and
            // "reloadTime" scores 2 for FIREARMS and wins. The score counts matched signature
            // words, not members, and ties keep the group listed first.
            int hits = 1;                                           // a signature naming a single member proves nothing
            foreach (var entry in MemberSignatures)
            {
                int score = entry.Item2.Count(word => members.Any(name => name.Contains(word)));
                if (score > hits) { hits = score; found = entry.Item1; }
            }
            return found;
        }

        private static string Squash(string value)
        {
            // Keeps letters and digits only, lower-cased: "Walkie-talkie" becomes "walkietalkie",
            // and null gives "".
            return string.IsNullOrEmpty(value) ? string.Empty : new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }
    }
}
