// Stand-in for Selectable Interiors (NoteBoxz): a `setinside <interior>` word for each of the game's interiors, plus
// `setinside none` and `setinside fullrandom`; the choice is kept in the mod's own static fields.
using BepInEx;
using StandIns;

namespace SelectableInteriors
{
    [BepInPlugin("NoteBoxz.SelectableInteriors", "SelectableInteriors", "1.0.0")]
    public class SelectableInteriors : BaseUnityPlugin
    {
        /// <summary>The game's interiors, by their dungeon flow number.</summary>
        private static readonly (string name, int id)[] Interiors = { ("Facility", 0), ("Mansion", 1), ("Mineshaft", 4) };

        public static int LVidForceing = -1;
        public static bool FullRandom;

        private void Awake()
        {
            LVidForceing = -1;
            FullRandom = false;
            Words.OnTerminal(this, terminal =>
            {
                Words.Add(terminal, "setinside", typed => Set(Words.Rest(typed).ToLowerInvariant()));
                // The listing words the mod registers, each with its answer as their node's text.
                foreach (string each in new[] { "none", "fullrandom", "facility", "mansion", "mineshaft" })
                    Words.Add(terminal, "setinside " + each, typed => "").displayText = Set(each, dry: true);
            });
        }

        private static string Set(string name, bool dry = false)
        {
            if (name == "none" || name == "fullrandom")
            {
                if (!dry) { LVidForceing = -1; FullRandom = name == "fullrandom"; }
                return name == "none" ? "No interior is forced." : "Interiors are fully random.";
            }
            foreach (var (interior, id) in Interiors)
                if (interior.ToLowerInvariant() == name)
                {
                    if (!dry) { LVidForceing = id; FullRandom = false; }
                    return "Forcing Interior " + interior + " (" + id + ") to be loaded";
                }
            return "No interior called " + name + ".";
        }
    }
}
