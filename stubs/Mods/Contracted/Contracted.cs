// Stand-in for Contracted (y4ngz): a contract on most moons each day, read through MoonContractApi; its `contracts`
// word listing them, and `defuse`, Field Support for the Defuse contract: questions about the briefcase answered by
// typing the choice, then the cut order and code worked out from the answers.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using StandIns;

namespace Y4NGZCompany.Contracts
{
    [BepInPlugin("com.y4ngz.company", "Contracted", "1.0.0")]
    public class ContractedPlugin : BaseUnityPlugin
    {
        internal static ContractedPlugin Instance;

        private static readonly (string question, string[] choices)[] Questions =
        {
            ("What colour is the briefcase's light?", new[] { "Crimson", "Amber", "Violet" }),
            ("How many wires does it have?", new[] { "Three", "Four", "Five" }),
        };

        private readonly List<int> answers = new List<int>();
        private bool started, reported;

        private void Awake()
        {
            Instance = this;
            Words.OnTerminal(this, terminal =>
            {
                Words.Add(terminal, "contracts", typed => "CONTRACTS\n" + string.Join("\n", StartOfRound.Instance.levels
                    .Where(level => _Shared.MoonContractApi.GetDisplayNameForLevelId(level.levelID) != null)
                    .Select(level => "Contract: " + level.PlanetName + " - " + _Shared.MoonContractApi.GetDisplayNameForLevelId(level.levelID))
                    .DefaultIfEmpty("No moon contracts today.")));
                Words.Add(terminal, "defuse", typed => Defuse(Words.Rest(typed).ToLowerInvariant()));
                foreach (string choice in Questions.SelectMany(question => question.choices))
                    Words.Add(terminal, choice.ToLowerInvariant(), typed => Answer(choice));
            });
        }

        private string Defuse(string verb)
        {
            switch (verb)
            {
                case "start": started = true; reported = false; answers.Clear(); return Asked();
                case "back": if (answers.Count > 0) answers.RemoveAt(answers.Count - 1); return started ? Asked() : Home();
                case "cancel": started = false; answers.Clear(); return Home();
                case "submit" when started && answers.Count == Questions.Length: started = false; reported = true; return "FIELD SUPPORT\nReported: " + Solution() + ".";
                case "status": return "FIELD SUPPORT\n" + (reported ? "The bomb is defused." : started ? "Answered " + answers.Count + " of " + Questions.Length + "." : "Not started.");
                case "instructions": return "FIELD SUPPORT\nRead what the crew sees on the briefcase, answer each question, then submit the cut order.";
                case "report": return "FIELD SUPPORT\n" + (reported ? "Last report: " + Solution() + "." : "Nothing reported yet.");
                default: return started ? Asked() : Home();
            }
        }

        private static string Home() => "FIELD SUPPORT\nSupport for the Defuse contract.\nType DEFUSE START to begin.";

        private string Answer(string choice)
        {
            if (!started || answers.Count == Questions.Length) return "There is no question to answer.";
            int at = System.Array.IndexOf(Questions[answers.Count].choices, choice);
            if (at < 0) return Asked();
            answers.Add(at);
            return Asked();
        }

        private string Asked()
        {
            if (answers.Count == Questions.Length)
                return "FIELD SUPPORT\n" + Solution() + "\nType SUBMIT to report it.\nBACK to correct an answer.";
            var (question, choices) = Questions[answers.Count];
            return "FIELD SUPPORT\n" + question + "\n" + string.Join("\n", choices.Select((choice, at) => (at + 1) + ". " + choice)) + "\nBACK to correct an answer.";
        }

        // Cut the wires from the one the light's colour names, round the count; the code is the order's numbers.
        private string Solution()
        {
            int wires = answers[1] + 3;
            IEnumerable<int> order = Enumerable.Range(0, wires).Select(at => (at + answers[0]) % wires + 1);
            return "Cut order " + string.Join("-", order) + ", code " + string.Concat(order.Take(4));
        }
    }
}

namespace Y4NGZCompany.Contracts._Shared
{
    public static class MoonContractApi
    {
        private static readonly (string name, string shortName, string briefing, string description)[] Kinds =
        {
            ("Defuse", "DEFUSE", "A bomb was left in the facility.", "Find the briefcase and defuse it with Field Support's help."),
            ("Bounty", "BOUNTY", "A creature has been eating the crews.", "Kill the marked creature and bring back proof."),
            ("Salvage", "SALVAGE", "The Company lost a prototype here.", "Find the prototype and bring it to the ship."),
        };

        private static readonly Dictionary<int, int> Assigned = new Dictionary<int, int>();

        /// <summary>Gives each moon but every third one its contract for the day.</summary>
        public static void RefreshAssignments(string reason)
        {
            Assigned.Clear();
            if (ContractedPlugin.Instance == null) return;
            int day = StartOfRound.Instance.gameStats.daysSpent;
            foreach (SelectableLevel level in StartOfRound.Instance.levels)
                if ((level.levelID + day) % 3 != 2) Assigned[level.levelID] = (level.levelID + day) % Kinds.Length;
        }

        private static string Of(int id, System.Func<(string name, string shortName, string briefing, string description), string> part) =>
            ContractedPlugin.Instance != null && Assigned.TryGetValue(id, out int kind) ? part(Kinds[kind]) : null;

        public static string GetDisplayNameForLevelId(int id) { if (Assigned.Count == 0) RefreshAssignments("asked"); return Of(id, kind => kind.name); }
        public static string GetShortNameForLevelId(int id) => Of(id, kind => kind.shortName);
        public static string GetTitleForLevelId(int id) => Of(id, kind => kind.name.ToUpperInvariant() + " CONTRACT");
        public static string GetBriefingForLevelId(int id) => Of(id, kind => kind.briefing);
        public static string GetGameplayDescriptionForLevelId(int id) => Of(id, kind => kind.description);
        public static string GetArtForLevelId(int id) => Of(id, kind => kind.name == "Defuse" ? "[=|==|=]\n <bomb> " : null);
    }
}
