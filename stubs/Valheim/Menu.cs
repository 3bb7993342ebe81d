// Stand-in for the game's Menu: the stand-in has no pause menu, so it is never shown.
public class Menu
{
    public static bool IsVisible() => false;
}
