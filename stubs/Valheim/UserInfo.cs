// Stand-in for the game's UserInfo: who wrote a chat line, as it travels with the line.
using Splatform;

public class UserInfo
{
    public PlatformUserID UserId;
}
