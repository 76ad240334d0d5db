/*
 * Every frame, takes every item that is not flight fuel out of the linked container. It returns
 * each such item to the local player if that player is within 8 units and has room, and otherwise
 * drops it 1.5 units above the object.
 */
using FlyingShips.Flight;
using UnityEngine;

namespace FlyingShips.Components
{
    public class FuelSlotFilter : MonoBehaviour
    {
        public Container Container;

        private void Update()
        {
            if (Container == null) return;
            var inv = Container.GetInventory();
            if (inv == null) return;

            // Copies the items to an array, because RemoveItem changes the inventory while the
            // loop runs.
            var items = inv.GetAllItems().ToArray();
            foreach (var it in items)
            {
                if (it?.m_shared == null) continue;
                if (FlightFuel.IsFlightFuel(it)) continue;

                // Clones the item and saves its stack size before removal, so the full stack can
                // be given back or dropped.
                var moved = it.Clone();
                int stack = it.m_stack;
                inv.RemoveItem(it, stack);

                Player player = Player.m_localPlayer;
                if (player != null && Vector3.Distance(
                        player.transform.position, transform.position) < 8f)
                {
                    if (!player.GetInventory().AddItem(moved))
                        ItemDrop.DropItem(moved, stack,
                            transform.position + Vector3.up * 1.5f,
                            transform.rotation);
                }
                else
                {
                    ItemDrop.DropItem(moved, stack,
                        transform.position + Vector3.up * 1.5f,
                        transform.rotation);
                }
            }
        }
    }
}
