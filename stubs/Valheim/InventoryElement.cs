// Stand-in for the game's InventoryElement: one slot of an inventory grid.
using UnityEngine;

public class InventoryElement : MonoBehaviour
{
}
