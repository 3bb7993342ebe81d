// Stand-in for the game's LiquidType: the liquids an object can float in.
public enum LiquidType
{
    Water,
}
