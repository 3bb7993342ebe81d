// Stand-in for the game's Player: the local player's foods, stamina, known recipes and materials, crafting station, controls and placing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public class Player : Humanoid
{
    public class Food
    {
        public float m_time;
    }

    public static Player m_localPlayer;

    public string m_playerName = "";
    public float m_stamina = 100f;
    public bool m_teleporting;
    public bool m_attached;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();

    private readonly List<Food> m_foods = new List<Food>();
    private readonly HashSet<string> m_knownRecipes = new HashSet<string>();
    private readonly HashSet<string> m_knownMaterial = new HashSet<string>();
    private CraftingStation m_currentStation;
    private bool m_blocking;

    public List<Food> GetFoods() => m_foods;

    // Dying empties the stomach.
    public override void OnDeath() => m_foods.Clear();

    public string GetPlayerName() => m_playerName;

    public bool IsRecipeKnown(string name) => m_knownRecipes.Contains(name);

    public void AddKnownRecipe(Recipe recipe) => m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);

    public bool IsKnownMaterial(string name) => m_knownMaterial.Contains(name);

    public void AddKnownItem(ItemDrop.ItemData item) => m_knownMaterial.Add(item.m_shared.m_name);

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public void SetCraftingStation(CraftingStation station) => m_currentStation = station;

    public bool IsTeleporting() => m_teleporting;

    public bool IsAttached() => m_attached;

    // A tool with build pieces in hand means placing.
    public bool InPlaceMode() => RightItem != null && RightItem.m_shared.m_buildPieces != null;

    public bool IsBlocking() => m_blocking;

    private void SetControls(bool block, bool blockHold) => m_blocking = blockHold;

    // These tiny bodies are kept out of line: inlined into UpdatePlacement, which Harmony compiles first, they would
    // hide their own patches.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HaveStamina(float amount) => m_stamina >= amount;

    // The stand-in's cost of one placement: stamina, and durability off the tool.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetBuildStamina() => 10f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetPlaceDurability(ItemDrop.ItemData tool) => 1f;

    public void UpdatePlacement(bool takeInput, float dt)
    {
        ItemDrop.ItemData tool = RightItem;
        if (!takeInput || !InPlaceMode() || !ZInput.GetButtonDown("Attack")) return;
        float stamina = GetBuildStamina();
        if (!HaveStamina(stamina))
        {
            Message(MessageHud.MessageType.Center, "$msg_nostamina");
            return;
        }
        m_stamina -= stamina;
        tool.m_durability -= GetPlaceDurability(tool);
    }
}
