// Stand-in for the game's Container: a chest's name and inventory, which it saves into its ZDO under ZDOVars.s_items.
using UnityEngine;

public class Container : MonoBehaviour
{
    public string m_name = "Container";

    private ZNetView m_nview;
    private Inventory m_inventory;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_inventory = new Inventory(m_name, 5, 2);
    }

    public Inventory GetInventory() => m_inventory;

    // Older saves hold the inventory as a Base64 string, newer ones as a byte array.
    public void Save(bool asString)
    {
        var pkg = new ZPackage();
        m_inventory.Save(pkg);
        if (asString) m_nview.GetZDO().Set(ZDOVars.s_items, pkg.GetBase64());
        else m_nview.GetZDO().Set(ZDOVars.s_items, pkg.GetArray());
    }
}
