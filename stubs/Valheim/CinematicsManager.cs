// Stand-in for the game's CinematicsManager: the stand-in has no cinematics, so none is ever playing.
public class CinematicsManager
{
    public static bool IsPlaying() => false;
}
