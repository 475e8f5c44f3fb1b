// Stand-in for Ship Computer Assistant's crew monitor (gavin): `crew upgrade` installs the software for credits, `crew` reports.
using BepInEx;
using GameNetcodeStuff;
using StandIns;

namespace ShipComputerAssistant
{
    [BepInPlugin("gavin.shipcomputerassistant", "Crew Monitor", "1.0.0")]
    public class CrewMonitor : BaseUnityPlugin
    {
        private const int Price = 100;
        private bool installed;

        private void Awake() => Words.OnTerminal(this, terminal => Words.Add(terminal, "crew", typed =>
        {
            if (Words.Rest(typed).ToLowerInvariant() == "upgrade")
            {
                if (installed) return "Crew Monitoring Software is already installed.";
                if (terminal.groupCredits < Price) return "Crew Monitoring Software costs $" + Price + ".";
                terminal.groupCredits -= Price;
                installed = true;
                return "Crew Monitoring Software installed. Your new balance is $" + terminal.groupCredits + ".";
            }
            if (!installed) return "Crew Monitoring Software is not installed. Type crew upgrade to buy it.";
            PlayerControllerB player = GameNetworkManager.Instance.localPlayerController;
            return "CREW STATUS\n" + player.playerUsername + ": " + (player.isPlayerDead ? "dead" : "alive");
        }));
    }
}
