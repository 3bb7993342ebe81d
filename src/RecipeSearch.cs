/*
 * Clones the build menu's search field into the crafting panel the first time the inventory opens
 * with the feature on, and uses its text to filter the recipe list. Each edit splits the text into
 * words, then asks the game to redraw the crafting panel, and the UpdateRecipeList prefix drops
 * every recipe whose localized or prefab name lacks one of those words. While the box is focused,
 * or on the frame its focus last ended, button and key queries report released, except mouse and a
 * few editing keys. The build menu's focus getter also reports true then. Hiding the inventory
 * clears the term without notification, so the next opening starts unfiltered.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Belrilor.Features;

// Adds a search box to the crafting menu which filters the recipe list by
// item name.
[HarmonyPatch]
internal static class RecipeSearch
{
    private const string FieldName = "belrilor_RecipeSearch";
    private const float Gap = 8f;
    /// <summary>
    /// Also the smallest gap an icon or station name must leave to the right of the box before it
    /// narrows the box.
    /// </summary>
    private const float MinWidth = 120f;
    private const float MaxWidth = 320f;
    /// <summary>
    /// Caps the box height even when the upgrade tab is taller.
    /// </summary>
    private const float MaxHeight = 36f;

    /// <summary>
    /// A shared empty array, so clearing allocates nothing; a length of zero means no filter is
    /// applied.
    /// </summary>
    private static readonly string[] NoWords = Array.Empty<string>();
    /// <summary>
    /// An open delegate into the game's non-public method, so OnTextChanged can redraw the panel
    /// directly.
    /// </summary>
    private static readonly Action<InventoryGui, bool> UpdateCraftingPanel =
        AccessTools.MethodDelegate<Action<InventoryGui, bool>>(
            AccessTools.Method(typeof(InventoryGui), "UpdateCraftingPanel"));
    /// <summary>
    /// May be null if the field is absent; Create reads it with a null-conditional and then logs a
    /// warning instead of throwing.
    /// </summary>
    private static readonly FieldInfo BuildSearchField =
        AccessTools.Field(typeof(BuildUi), "m_searchField");

    /// <summary>
    /// Stays null until Create succeeds, and every patch checks it first.
    /// </summary>
    private static TMP_InputField s_field;
    private static MethodInfo s_activateInputField;
    private static GameObject s_clearButton;
    private static string[] s_words = NoWords;
    /// <summary>
    /// Show retries Create on every opening while the field is null, so this flag keeps the warning
    /// to a single log line.
    /// </summary>
    private static bool s_warnedMissingSource;

    // Frame of the last focus change. While that frame is current or the field
    // is focused, keys belong to the field.
    private static int s_blockUntilFrame = -1;

    private static bool Enabled => BelrilorPlugin.Cfg.RecipeSearchEnabled.Value;

    /// <summary>
    /// The frame check also covers the frame in which editing ended, so the key that ended it, such
    /// as Enter or Escape, isn't acted on by the game in that same frame.
    /// </summary>
    private static bool BlockGameInput =>
        s_field != null &&
        ((s_field.isFocused && s_field.gameObject.activeInHierarchy) ||
         Time.frameCount == s_blockUntilFrame);

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateRecipeList))]
    [HarmonyPrefix]
    private static void UpdateRecipeList_Prefix(List<Recipe> recipes)
    {
        // With no words or the feature off, the game's list is left untouched.
        if (s_words.Length == 0 || !Enabled)
            return;

        // Filters the caller's list in place, so the game goes on building from the reduced list.
        recipes.RemoveAll(recipe => !Matches(recipe));
    }

    private static bool Matches(Recipe recipe)
    {
        ItemDrop item = recipe.m_item;
        // Recipes without an item are never filtered out.
        if (item == null)
            return true;

        string name = Localization.instance.Localize(item.m_itemData.m_shared.m_name);
        string prefab = item.name;
        // Every word must appear, but each may match either name. With words "bronze" and "nail",
        // an item is kept if each word occurs in its display name or its prefab name.
        foreach (string word in s_words)
        {
            if (!Contains(name, word) && !Contains(prefab, word))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Culture-invariant substring test that ignores case and nonspacing marks, so "e" finds "É".
    /// </summary>
    private static bool Contains(string text, string word) =>
        CultureInfo.InvariantCulture.CompareInfo.IndexOf(
            text, word, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;

    private static void SetTerm(string text)
    {
        // Splits on spaces and tabs and drops empty pieces, so "  iron   ore " gives ["iron",
        // "ore"]. Whitespace-only text gives an empty array and no filter.
        s_words = string.IsNullOrEmpty(text)
            ? NoWords
            : text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
    }

    // While typing in the recipe search, the game treats it like its own
    // focused search field.
    [HarmonyPatch(typeof(BuildUi), "SearchFieldFocused", MethodType.Getter)]
    [HarmonyPostfix]
    private static void SearchFieldFocused_Postfix(ref bool __result)
    {
        // Only ever forces true, so the game's own search field still counts when focused.
        if (BlockGameInput)
            __result = true;
    }

    [HarmonyPatch(typeof(ZInput), nameof(ZInput.TryGetButtonState))]
    private static class ZInput_TryGetButtonState
    {
        private static bool Prefix(string name, ref bool __result)
        {
            // Mouse buttons stay usable while typing.
            if (!BlockGameInput || name.StartsWith("Mouse", StringComparison.Ordinal))
                return true;

            // Reports the button as not pressed and skips the original query.
            __result = false;
            return false;
        }
    }

    [HarmonyPatch(typeof(ZInput), nameof(ZInput.TryGetKeyStateLowLevel))]
    private static class ZInput_TryGetKeyStateLowLevel
    {
        private static bool Prefix(KeyCode keyCode, ref bool __result)
        {
            // Control, Backspace, Delete and the mouse 'keys' stay reachable
            // while typing, the rest is kept from the game.
            if (!BlockGameInput ||
                (keyCode >= KeyCode.Mouse0 && keyCode <= KeyCode.Mouse6) ||
                keyCode == KeyCode.LeftControl || keyCode == KeyCode.RightControl ||
                keyCode == KeyCode.Backspace || keyCode == KeyCode.Delete)
                return true;

            // Reports the key as not pressed and skips the original query.
            __result = false;
            return false;
        }
    }

    // F focuses the box while the crafting menu is open.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Update))]
    [HarmonyPostfix]
    private static void Update_Postfix()
    {
        // Nothing to do while the box is missing, disabled, hidden by Show, or already focused.
        if (s_field == null || !Enabled || s_field.isFocused ||
            !s_field.gameObject.activeInHierarchy)
            return;

        // Keeps F free for other text inputs and overlays that may be open over the inventory.
        if (!InventoryGui.IsVisible() ||
            (Chat.instance != null && Chat.instance.HasFocus()) ||
            Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() ||
            Minimap.IsOpen())
            return;

        if (ZInput.GetKeyDown(KeyCode.F, true))
            Focus();
    }

    /// <summary>
    /// Callers must have checked that s_field exists.
    /// </summary>
    private static void Focus()
    {
        // Looked up on the field's own type first, falling back to TMP_InputField.
        s_activateInputField ??=
            s_field.GetType().GetMethod("ActivateInputField",
                BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly,
                null, Type.EmptyTypes, null) ??
            AccessTools.Method(typeof(TMP_InputField), "ActivateInputField");
        // The method is cached after the first lookup and invoked with no arguments.
        s_activateInputField.Invoke(s_field, null);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    [HarmonyPostfix]
    private static void Show_Postfix(InventoryGui __instance)
    {
        // When the feature is off, an existing box is hidden and none is created.
        if (!Enabled)
        {
            if (s_field != null)
                s_field.gameObject.SetActive(false);
            return;
        }

        // Created once and reused on reopen, the UI object survives hiding.
        if (s_field == null)
            Create(__instance);
        // Create can fail and leave the field null, in which case the next Show tries again.
        if (s_field != null)
            s_field.gameObject.SetActive(true);
    }

    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Hide))]
    [HarmonyPostfix]
    private static void Hide_Postfix()
    {
        // With no term and no focus there is nothing to reset.
        if (s_field == null || (s_words.Length == 0 && !s_field.isFocused))
            return;

        // Must not fire onValueChanged, that would repopulate the recipe list.
        s_field.DeactivateInputField(false);
        // Because no change event fires, the words and the clear button must be reset by hand in
        // the next steps.
        s_field.SetTextWithoutNotify("");
        SetTerm("");
        if (s_clearButton != null)
            s_clearButton.SetActive(false);
    }

    private static void Create(InventoryGui gui)
    {
        // Borrowed only as a layout and style template. Its own handlers drive
        // the build menu search, so its event slots are dropped in the clone.
        TMP_InputField template = Hud.instance != null && Hud.instance.m_buildUi != null
            ? BuildSearchField?.GetValue(Hud.instance.m_buildUi) as TMP_InputField
            : null;
        // Returns with s_field still null, so the box simply doesn't appear.
        if (template == null)
        {
            if (!s_warnedMissingSource)
            {
                s_warnedMissingSource = true;
                BelrilorPlugin.Log.LogWarning(
                    "RecipeSearch: the build menu search field was not found, " +
                    "the recipe search box is unavailable");
            }
            return;
        }

        // Placed in the panel that holds the upgrade tab.
        RectTransform tab = gui.m_tabUpgrade.GetComponent<RectTransform>();
        // The upgrade tab's parent is preferred; its grandparent is used only when that parent has
        // a layout group or isn't a RectTransform.
        RectTransform actionPanel = tab.parent as RectTransform;
        // A panel that lays out its children would move the box, so its parent is used.
        if (actionPanel == null || actionPanel.GetComponent<LayoutGroup>() != null)
            actionPanel = (actionPanel != null ? actionPanel.parent : tab.parent) as RectTransform;
        if (actionPanel == null)
            return;

        // Parenting with worldPositionStays false keeps the template's local values, which Layout
        // then overwrites.
        GameObject clone = UnityEngine.Object.Instantiate(template.gameObject, actionPanel, false);
        clone.name = FieldName;
        // The template may be inactive, and the clone inherits that state.
        clone.SetActive(true);
        s_field = clone.GetComponent<TMP_InputField>();

        // Replacing the event objects, rather than clearing them, also drops persistent listeners,
        // which RemoveAllListeners would keep.
        s_field.onValueChanged = new TMP_InputField.OnChangeEvent();
        s_field.onEndEdit = new TMP_InputField.SubmitEvent();
        s_field.onSubmit = new TMP_InputField.SubmitEvent();
        s_field.onSelect = new TMP_InputField.SelectionEvent();
        s_field.onDeselect = new TMP_InputField.SelectionEvent();
        // Clears the submit handler carried over from the build field.
        Traverse.Create(s_field).Field("OnInputSubmit").SetValue(null);
        // Drops any text copied from the build menu field.
        s_field.SetTextWithoutNotify("");
        s_field.lineType = TMP_InputField.LineType.SingleLine;
        s_field.characterLimit = 40;
        // Escape keeps the typed text instead of reverting it.
        s_field.restoreOriginalTextOnEscape = false;
        // Stops arrow keys or a gamepad from moving selection out of the box.
        s_field.navigation = new Navigation { mode = Navigation.Mode.None };

        s_field.onValueChanged.AddListener(OnTextChanged);
        // Marks the frame on which editing ended or focus left, extending BlockGameInput through
        // that frame.
        s_field.onEndEdit.AddListener(_ => s_blockUntilFrame = Time.frameCount);
        s_field.onDeselect.AddListener(_ => s_blockUntilFrame = Time.frameCount);

        // A placeholder from the template is kept; one is only supplied when it is empty.
        if (s_field.placeholder is TMP_Text placeholder && string.IsNullOrEmpty(placeholder.text))
            placeholder.text = "Search...";

        RectTransform rect = (RectTransform)clone.transform;
        // The returned height also sizes the square clear button.
        float height = Layout(gui, tab, actionPanel, rect);
        CreateClearButton(gui, rect, height);

        BelrilorPlugin.Log.LogDebug(
            $"RecipeSearch: box under '{actionPanel.name}' at {rect.anchoredPosition}, size {rect.sizeDelta}");
    }

    private static float Layout(InventoryGui gui, RectTransform tab, RectTransform parent, RectTransform rect)
    {
        // Corners 2 and 3 are the tab's top-right and bottom-right, so the box starts just right
        // of the tab and is centered on it vertically.
        Vector2 top = LocalCorner(parent, tab, 2);
        Vector2 bottom = LocalCorner(parent, tab, 3);
        // A 44-unit-tall tab gives a 36-unit box centered on the tab's midline.
        float height = Mathf.Min(top.y - bottom.y, MaxHeight);
        float center = (top.y + bottom.y) * 0.5f;

        float left = top.x + Gap;
        float right = parent.rect.xMax - Gap;
        foreach (RectTransform other in new[]
                 {
                     gui.m_craftingStationIcon?.rectTransform,
                     gui.m_craftingStationName?.rectTransform
                 })
        {
            if (other == null)
                continue;
            float start = LocalCorner(parent, other, 1).x;
            // Elements that start within MinWidth of the box's left edge are ignored rather than
            // squeezing it.
            if (start > left + MinWidth)
                right = Mathf.Min(right, start - Gap);
        }
        // With left at 100, right at 300 gives a width of 200, but right at 180 gives 80, which is
        // raised to 120 even if it overlaps.
        float width = Mathf.Clamp(right - left, MinWidth, MaxWidth);

        rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
        rect.pivot = new Vector2(0f, 1f);
        // Anchor and pivot are both top-left, so the position is measured from the parent's
        // top-left corner to the box's top edge, which is usually negative in y.
        rect.anchoredPosition = new Vector2(left - parent.rect.xMin, center + height * 0.5f - parent.rect.yMax);
        rect.sizeDelta = new Vector2(width, height);
        rect.localScale = Vector3.one;

        return height;
    }

    private static Vector2 LocalCorner(RectTransform space, RectTransform target, int corner)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, in that order.
        Vector3[] buffer = new Vector3[4];
        target.GetWorldCorners(buffer);
        // The Vector3 is converted implicitly, dropping z.
        return space.InverseTransformPoint(buffer[corner]);
    }

    private static void CreateClearButton(InventoryGui gui, RectTransform field, float size)
    {
        GameObject root = new("ClearButton", typeof(RectTransform), typeof(Image), typeof(Button));
        RectTransform rect = (RectTransform)root.transform;
        rect.SetParent(field, false);
        // Anchored to the field's right middle, 2 units in from the edge, as a square as tall as
        // the box.
        rect.anchorMin = rect.anchorMax = new Vector2(1f, 0.5f);
        rect.pivot = new Vector2(1f, 0.5f);
        rect.anchoredPosition = new Vector2(-2f, 0f);
        rect.sizeDelta = new Vector2(size, size);
        // The transparent image still takes clicks, so the whole square acts as the button.
        root.GetComponent<Image>().color = Color.clear;

        GameObject textObj = new("Text", typeof(RectTransform));
        RectTransform textRect = (RectTransform)textObj.transform;
        textRect.SetParent(rect, false);
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.offsetMin = textRect.offsetMax = Vector2.zero;

        TextMeshProUGUI text = textObj.AddComponent<TextMeshProUGUI>();
        // Borrows the font from the craft tab's text, inactive children included; without one, the
        // TMP defaults stay.
        TMP_Text template = gui.m_tabCraft.GetComponentInChildren<TMP_Text>(true);
        if (template != null)
        {
            text.font = template.font;
            text.fontSharedMaterial = template.fontSharedMaterial;
            text.fontSize = template.fontSize;
        }
        text.text = "X";
        text.alignment = TextAlignmentOptions.Center;
        text.enableAutoSizing = true;
        text.fontSizeMin = 8f;
        text.fontSizeMax = size * 0.7f;
        // Clicks pass through the cross to the image behind it.
        text.raycastTarget = false;

        Button button = root.GetComponent<Button>();
        // Colour tints apply to the cross itself, not the invisible image.
        button.targetGraphic = text;
        ColorBlock colors = button.colors;
        colors.normalColor = new Color(0.8f, 0.78f, 0.7f, 1f);
        colors.highlightedColor = Color.white;
        colors.pressedColor = new Color(0.6f, 0.6f, 0.6f, 1f);
        // After a click, the button falls back to the normal colour instead of staying in its
        // selected colour.
        colors.selectedColor = colors.normalColor;
        button.colors = colors;
        button.onClick.AddListener(OnClearPressed);

        // Keeps the text clear of the cross.
        RectTransform viewport = s_field.textViewport;
        if (viewport != null)
        {
            // Moves the text's right edge at least size+2 in from the field's right edge; with a
            // height of 36 that is -38, and a larger existing inset is kept.
            viewport.offsetMax = new Vector2(
                Mathf.Min(viewport.offsetMax.x, -(size + 2f)),
                viewport.offsetMax.y);
        }

        s_clearButton = root;
        // Hidden until there are words to clear.
        s_clearButton.SetActive(false);
    }

    /// <summary>
    /// Runs for every edit, including the text reset in OnClearPressed.
    /// </summary>
    private static void OnTextChanged(string text)
    {
        SetTerm(text);
        // Whitespace-only text counts as empty and keeps the button hidden.
        if (s_clearButton != null)
            s_clearButton.SetActive(s_words.Length != 0);

        InventoryGui gui = InventoryGui.instance;
        // The words are still stored when no redraw is possible, and they apply to the next list
        // build.
        if (gui == null || !InventoryGui.IsVisible() || Player.m_localPlayer == null)
            return;

        // Redraws the crafting panel so the new words take effect immediately.
        UpdateCraftingPanel(gui, false);
        // The list is rebuilt, so it scrolls back to the top.
        if (gui.m_recipeListScroll != null)
            gui.m_recipeListScroll.value = 1f;
    }

    private static void OnClearPressed()
    {
        if (s_field == null)
            return;

        // Setting text afterwards fires onValueChanged, so OnTextChanged clears the words, hides
        // the button and redraws the list.
        s_field.DeactivateInputField(false);
        s_field.text = "";
    }
}
