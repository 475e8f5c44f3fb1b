// Stand-in for ShipInventory: an Interactive Terminal API application under `ship` that puts the scrap lying in the ship
// away into an inventory and takes it out again.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using InteractiveTerminalAPI.UI;
using UnityEngine;

namespace ShipInventory
{
    [BepInPlugin("ShipInventory", "ShipInventory", "1.2.0")]
    public class ShipInventoryPlugin : BaseUnityPlugin
    {
        internal static readonly List<GrabbableObject> Stored = new List<GrabbableObject>();

        private void Awake()
        {
            Stored.Clear();
            StandIns.Words.OnTerminal(this, terminal => InteractiveTerminalManager.RegisterApplication<Inventory>("ship"));
        }
    }

    public class Inventory : InteractiveTerminalApplication
    {
        public override void Initialization() => Show(Screen(""));

        private BoxedScreen Screen(string said)
        {
            IEnumerable<CursorElement> away = Object.FindObjectsOfType<GrabbableObject>()
                .Where(item => item.itemProperties != null && item.itemProperties.isScrap && item.isInShipRoom && !item.isHeld)
                .Select(item => new CursorElement { Name = "Store " + item.itemProperties.itemName, Action = () => Move(item, true) });
            IEnumerable<CursorElement> back = ShipInventoryPlugin.Stored.Select(item => new CursorElement { Name = "Take " + item.itemProperties.itemName, Action = () => Move(item, false) });
            return new BoxedScreen { Title = "Ship inventory", Text = said + (said.Length > 0 ? "\n" : "") + ShipInventoryPlugin.Stored.Count + " stored", Menu = new CursorMenu { elements = away.Concat(back).ToArray() } };
        }

        private void Move(GrabbableObject item, bool putAway)
        {
            item.gameObject.SetActive(!putAway);
            if (putAway) ShipInventoryPlugin.Stored.Add(item);
            else ShipInventoryPlugin.Stored.Remove(item);
            Show(Screen((putAway ? "Stored " : "Took out ") + item.itemProperties.itemName + "."));
        }
    }
}
