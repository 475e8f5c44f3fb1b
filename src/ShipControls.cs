/*
 * Adds ship-control buttons to a status panel: one per teleporter, doors, lights when present, and
 * the lever. The teleporter and door buttons check again at click time whether the game's trigger
 * is interactable, and the door button invokes the game's own trigger for the local player. The
 * lever opens a Window that asks before pulling, or tells when it cannot be pulled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ClickableTerminal;

// The ship's own controls, as buttons under the terminal's status panel: the teleporters, the hangar
// doors, the lights and the lever. Each button calls the game's own handler; the lever asks first.
internal static class ShipControls
{
    internal static void AddTo(Detail panel)
    {
        StartOfRound round = StartOfRound.Instance;
        if (round == null) return;

        foreach (ShipTeleporter device in Teleporters())
        {
            // A teleporter with no button trigger counts as charged.
            bool charged = device.buttonTrigger == null || device.buttonTrigger.interactable;
            panel.Buttons.Add(new ToolButton
            {
                Label = charged ? (device.isInverseTeleporter ? "INVERSE" : "TELEPORT") : "CHARGING",
                Off = !charged,
                Row = 1,
                Click = () =>
                {
                    // Checked again on click, because the button may have been built before the
                    // teleporter changed state or was destroyed.
                    if (device != null && device.buttonTrigger != null && device.buttonTrigger.interactable)
                    {
                        device.PressTeleportButtonOnLocalClient();
                    }
                },
            });
        }

        panel.Buttons.Add(new ToolButton
        {
            Label = "DOORS",
            Active = round.shipHasLanded && !round.hangarDoorsClosed,
            Off = !round.shipHasLanded,
            Row = 2,
            Click = ToggleDoors,
        });

        if (round.shipRoomLights != null)
        {
            panel.Buttons.Add(new ToolButton
            {
                Label = "LIGHTS",
                Active = round.shipRoomLights.areLightsOn,
                Row = 2,
                Click = () => round.shipRoomLights.ToggleShipLights(),
            });
        }

        panel.Buttons.Add(new ToolButton
        {
            Label = round.shipHasLanded ? "TAKE OFF" : round.inShipPhase ? "LAND" : "LEVER",
            Off = !round.shipHasLanded && !round.inShipPhase,
            Primary = true,
            Click = LeverWindow,
        });
    }

    // The teleporters the ship has, the ordinary one before the inverse one.
    private static IEnumerable<ShipTeleporter> Teleporters()
    {
        // This prunes destroyed teleporters from the shared list itself, not from a copy.
        List<ShipTeleporter> found = ClickableTerminal.Patches.ShipWatch.Teleporters;
        found.RemoveAll(teleporter => teleporter == null);
        // Ordering by the bool puts false first, so the ordinary teleporter comes before the
        // inverse one.
        return found.OrderBy(teleporter => teleporter.isInverseTeleporter);
    }

    // Presses the ship's own door button: the start button while the doors are closed, the stop
    // button while they are open.
    private static void ToggleDoors()
    {
        StartOfRound round = StartOfRound.Instance;
        if (round == null || !round.shipHasLanded) return;

        // Found by object name: the start button while the doors are closed, the stop button while
        // they are open.
        GameObject button = GameObject.Find(round.hangarDoorsClosed ? "StartButton" : "StopButton");
        InteractTrigger trigger = button != null ? button.GetComponentInChildren<InteractTrigger>() : null;

        if (trigger != null && trigger.interactable)
        {
            trigger.onInteract.Invoke(GameNetworkManager.Instance.localPlayerController);
        }
    }

    // Asks before pulling the lever, and says so when it cannot be pulled.
    private static void LeverWindow()
    {
        StartOfRound round = StartOfRound.Instance;
        StartMatchLever lever = Object.FindObjectOfType<StartMatchLever>();
        // The lever counts only when its trigger exists and is interactable and the ship is
        // neither travelling nor leaving.
        bool pullable = round != null && lever != null && lever.triggerScript != null
            && lever.triggerScript.interactable
            && !round.travellingToNewLevel && !round.shipIsLeaving;

        string question = null;
        // Landed takes precedence; a landing question also needs a current level to name.
        if (pullable && round.shipHasLanded)
        {
            question = "Take off and leave this moon?";
        }
        else if (pullable && round.inShipPhase && round.currentLevel != null)
        {
            question = "Land on " + MoonsPage.NameOf(round.currentLevel) + "?";
        }

        Window window = new() { Title = "LEVER", Text = question ?? "The lever cannot be pulled right now." };
        if (question != null)
        {
            window.Buttons.Add(new ToolButton
            {
                Label = round.shipHasLanded ? "TAKE OFF" : "LAND",
                Click = () =>
                {
                    // The window closes first, then the lever plays its animation and is pulled.
                    Window.Close();
                    lever.LeverAnimation();
                    lever.PullLever();
                },
            });
        }
        // With a question this is the cancel button; otherwise it is the only button and just
        // closes the window.
        window.Buttons.Add(new ToolButton { Label = question != null ? "CANCEL" : "OK", Click = Window.Close });
        Window.Show(window);
    }
}
