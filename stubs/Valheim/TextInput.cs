// Stand-in for the game's TextInput: the stand-in has no text input dialog, so it is never shown.
public class TextInput
{
    public static bool IsVisible() => false;
}
