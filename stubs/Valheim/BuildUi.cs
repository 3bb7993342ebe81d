// Stand-in for the game's BuildUi: the build menu, with its search field.
using TMPro;
using UnityEngine;

public class BuildUi : MonoBehaviour
{
    private TMP_InputField m_searchField;

    private bool SearchFieldFocused => m_searchField != null && m_searchField.isFocused;

    // The menu's prefab wires its own search field: the input field under it.
    private void Awake() => m_searchField = GetComponentInChildren<TMP_InputField>(true);
}
