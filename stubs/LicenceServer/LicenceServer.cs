// Stand-in for the licence server, which cannot be reached from here: it refuses every name and key,
// so the program stays a demo version.
namespace SocialMediaPhoneExtractor
{
    public static class LicenceServer
    {
        public static bool Register(string Name, string Key)
        {
            return false;
        }
    }
}
