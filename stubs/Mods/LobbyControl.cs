// Stand-in for LobbyControl (mattymatty): its `lobby` words, answered from a lobby kept here and the game's save: a save
// loaded sets the group's credits, dropall drops what every player holds into the ship, clear starts a new game.
using System.Linq;
using BepInEx;
using StandIns;
using UnityEngine;

namespace LobbyControl
{
    [BepInPlugin("mattymatty.LobbyControl", "LobbyControl", "2.5.0")]
    public class LobbyControl : BaseUnityPlugin
    {
        private bool open = true, autosave;
        private string visibility = "public", name = "Crew lobby";

        private void Awake() => Words.OnTerminal(this, terminal => Words.Add(terminal, "lobby", typed => Answer(terminal, typed)));

        private string Answer(Terminal terminal, string typed)
        {
            string verb = Words.Rest(typed).Split(' ')[0].ToLowerInvariant(), rest = Words.Rest(typed, 2);
            GameNetworkManager game = GameNetworkManager.Instance;
            switch (verb)
            {
                case "open": case "close":
                    if (!StartOfRound.Instance.inShipPhase) return "The lobby can only be opened or closed in orbit.";
                    open = verb == "open";
                    return "Lobby is now " + (open ? "open" : "closed") + ".";
                case "public": case "friend": case "private":
                    visibility = verb;
                    return "Lobby is now " + (verb == "friend" ? "friends only" : verb) + ".";
                case "rename" when rest.Length > 0: name = rest; return "Lobby renamed to \"" + name + "\".";
                case "autosave": autosave = !autosave; return "Autosave is now " + (autosave ? "on" : "off") + ".";
                case "save" when rest.Length > 0: game.currentSaveFileName = rest; game.SaveGame(); return "Saved to " + rest + ".";
                case "switch" when rest.Length > 0: game.currentSaveFileName = rest; return "Now saving to " + rest + ".";
                case "load" when rest.Length > 0:
                    if (!ES3.KeyExists("GroupCredits", rest)) return "There is no save " + rest + ".";
                    game.currentSaveFileName = rest;
                    terminal.groupCredits = ES3.Load("GroupCredits", rest, terminal.groupCredits);
                    return "Loaded " + rest + ".";
                case "dropall":
                    var held = Object.FindObjectsOfType<GrabbableObject>().Where(item => item.isHeld || item.isPocketed).ToList();
                    foreach (GrabbableObject item in held)
                    {
                        item.isHeld = item.isPocketed = false;
                        game.localPlayerController.SetItemInElevator(true, true, item);   // everyone stands in the ship
                    }
                    return "Every player dropped what they held: " + held.Count + " items.";
                case "clear":
                    ES3.DeleteFile(game.currentSaveFileName);
                    terminal.groupCredits = 60;
                    StartOfRound.Instance.gameStats = new EndOfGameStats();
                    TimeOfDay.Instance.quotaFulfilled = 0;
                    TimeOfDay.Instance.daysUntilDeadline = 3;
                    return "The lobby was reset to a new game.";
                case "status": case "":
                    return "Lobby \"" + name + "\" is " + (open ? "open" : "closed") + " and " + visibility
                        + ".\nSave file: " + game.currentSaveFileName + "\nAutosave: " + (autosave ? "on" : "off");
                default: return "Unknown lobby command: " + verb;
            }
        }
    }
}
