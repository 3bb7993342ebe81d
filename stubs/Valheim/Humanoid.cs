// Stand-in for the game's Humanoid: a character with an inventory and an item in its right hand.
public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory("Inventory", 8, 4);
    public bool m_inAttack;

    public ItemDrop.ItemData RightItem { get; set; }

    public Inventory GetInventory() => m_inventory;

    public ItemDrop.ItemData GetCurrentWeapon() => RightItem;

    public bool InAttack() => m_inAttack;

    public void Message(MessageHud.MessageType type, string msg)
    {
        // Only the local player has a HUD.
        if (this == Player.m_localPlayer) MessageHud.instance.ShowMessage(type, msg);
    }
}
