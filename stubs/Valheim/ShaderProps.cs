// Stand-in for the game's ShaderProps: ids of the shader properties it sets.
public static class ShaderProps
{
    public static readonly int _EmissionColor = "_EmissionColor".GetStableHashCode();
}
