// Stand-in: Application.SetHighDpiMode and HighDpiMode come with the Windows Forms of .NET Core 3.0
// and later. No package serves them for net48 and Mono lacks them, so this gives Program.cs the one
// call it makes. Mono's X11 windows have no per-process DPI mode: the call changes nothing.
namespace System.Windows.Forms
{
    public enum HighDpiMode
    {
        SystemAware
    }

    public static class ApplicationHighDpiExtensions
    {
        extension(Application)
        {
            public static bool SetHighDpiMode(HighDpiMode highDpiMode) => false;
        }
    }
}
