// Stand-in for the game's InventoryGui: the inventory and crafting panel, with its recipe list, requirement rows and repairs.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGui : MonoBehaviour
{
    // One row of the recipe list.
    private class RecipeDataPair(Recipe recipe, GameObject element)
    {
        public Recipe Recipe => recipe;
        public GameObject InterfaceElement => element;
    }

    public static InventoryGui instance { get; private set; }

    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public Image m_craftingStationIcon;
    public TMP_Text m_craftingStationName;
    public Scrollbar m_recipeListScroll;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;

    private readonly List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    private int m_selectedRecipe;
    private bool m_visible;

    private void Awake() => instance = this;

    public static bool IsVisible() => instance != null && instance.m_visible;

    // Kept out of line, so its patches also run when CraftingStation.Interact, patched first, opens the panel.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show()
    {
        m_visible = true;
        if (Player.m_localPlayer) UpdateCraftingPanel(true);
    }

    public void Hide() => m_visible = false;

    public void Update()
    {
        if (m_visible) UpdateRecipeGamepadInput();
    }

    // The recipes the local player knows.
    private void UpdateCraftingPanel(bool focusView)
    {
        Player player = Player.m_localPlayer;
        UpdateRecipeList(ObjectDB.instance.m_recipes.FindAll(r => r.m_item != null && player.IsRecipeKnown(r.m_item.m_itemData.m_shared.m_name)));
    }

    public void UpdateRecipeList(List<Recipe> recipes)
    {
        foreach (RecipeDataPair pair in m_availableRecipes) Destroy(pair.InterfaceElement);
        m_availableRecipes.Clear();
        foreach (Recipe recipe in recipes) AddRecipeToList(Player.m_localPlayer, recipe, null, true);
        SetRecipe(0, false);
    }

    private void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        // The player, item and canCraft arguments are ignored. The row stays as the prefab made
        // it, without the recipe name or icon that the game's list fills in.
        GameObject element = Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.GetComponent<Button>()?.onClick.AddListener(() => OnSelectedRecipe(element));
        m_availableRecipes.Add(new RecipeDataPair(recipe, element));
    }

    private void OnSelectedRecipe(GameObject button) => SetRecipe(m_availableRecipes.FindIndex(p => p.InterfaceElement == button), false);

    private void UpdateRecipeGamepadInput()
    {
        if (ZInput.GetButtonDown("JoyLStickDown")) SetRecipe(Mathf.Min(m_selectedRecipe + 1, m_availableRecipes.Count - 1), true);
        if (ZInput.GetButtonDown("JoyLStickUp")) SetRecipe(Mathf.Max(m_selectedRecipe - 1, 0), true);
    }

    // The chosen row shows its "selected" image.
    private void SetRecipe(int index, bool center)
    {
        m_selectedRecipe = index;
        for (int i = 0; i < m_availableRecipes.Count; i++)
        {
            Transform selected = m_availableRecipes[i].InterfaceElement.transform.Find("selected");
            if (selected != null) selected.gameObject.SetActive(i == index);
        }
    }

    // Shows the amount a requirement needs; a row without one is left unused.
    public static bool SetupRequirement(Transform elementRoot, Piece.Requirement req, Player player, bool craft, int quality, int craftMultiplier)
    {
        int amount = req != null && req.m_resItem != null ? req.GetAmount(quality) * craftMultiplier : 0;
        if (amount <= 0) return false;
        elementRoot.Find("res_amount").GetComponent<TMP_Text>().text = amount.ToString();
        return true;
    }

    // The first worn item whose recipe is crafted or repaired at the player's current station.
    private ItemDrop.ItemData FirstRepairable()
    {
        CraftingStation station = Player.m_localPlayer ? Player.m_localPlayer.GetCurrentCraftingStation() : null;
        return station == null ? null : Player.m_localPlayer.GetInventory().GetAllItems().Find(i => i.m_durability < i.GetMaxDurability() &&
            ObjectDB.instance.GetRecipe(i) is Recipe r && (r.m_craftingStation == station || r.m_repairStation == station));
    }

    private bool HaveRepairableItems() => FirstRepairable() != null;

    private void RepairOneItem()
    {
        ItemDrop.ItemData item = FirstRepairable();
        if (item == null) return;
        item.m_durability = item.GetMaxDurability();
        Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_repaired");
    }
}
