// Stand-in for Splatform's PlatformUserID: a platform account id, equal by value so it can key a dictionary.
namespace Splatform
{
    public record struct PlatformUserID(string Id);
}
