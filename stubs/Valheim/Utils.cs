// Stand-in for the game's Utils: the few helpers the plug-in calls.
using UnityEngine;

public static class Utils
{
    public static float LengthXZ(Vector3 v) => Mathf.Sqrt(v.x * v.x + v.z * v.z);

    // A copy is named after its prefab plus "(Clone)".
    public static string GetPrefabName(GameObject go) => go.name.Replace("(Clone)", "");

    // Moves the rect back inside the screen where it sticks out.
    public static void ClampUIToScreen(RectTransform transform)
    {
        var corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        float dx = Mathf.Min(0f, Screen.width - corners[2].x) - Mathf.Min(0f, corners[0].x);
        float dy = Mathf.Min(0f, Screen.height - corners[2].y) - Mathf.Min(0f, corners[0].y);
        transform.position += new Vector3(dx, dy, 0f);
    }

    public static Transform FindChild(Transform parent, string name)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            Transform child = parent.GetChild(i);
            if (child.name == name) return child;
            Transform found = FindChild(child, name);
            if (found != null) return found;
        }
        return null;
    }
}
