// Stand-in for the phone SDK's shell (Microsoft.Phone.Shell).
namespace Microsoft.Phone.Shell
{
    public static class SystemTray
    {
        public static bool IsVisible { get; set; }
    }
}
