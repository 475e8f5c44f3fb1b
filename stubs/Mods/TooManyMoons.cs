// Stand-in for TooManyMoons: its rotation, a few of the catalogue's moons drawn for each day from the day's number.
using System.Linq;
using BepInEx;

namespace TooManyMoons
{
    [BepInPlugin("TooManyMoons", "TooManyMoons", "1.0.0")]
    public class TooManyMoonsPlugin : BaseUnityPlugin
    {
        internal static TooManyMoonsPlugin Running;
        internal static int Drawn = 3;

        private void Awake()
        {
            Running = this;
            Drawn = Config.Bind("Rotation", "MoonsDrawn", 3, "How many moons the rotation draws each day.").Value;
        }
    }

    public static class RotationApi
    {
        public static bool Active => TooManyMoonsPlugin.Running != null;

        /// <summary>Whether the moon is among those drawn today.</summary>
        public static bool IsDrawn(SelectableLevel level)
        {
            var today = new System.Random(StartOfRound.Instance.gameStats.daysSpent);
            return Active && StartOfRound.Instance.levels.Where(each => each.sceneName != "CompanyBuilding")
                .OrderBy(each => today.Next()).Take(TooManyMoonsPlugin.Drawn).Contains(level);
        }
    }
}
