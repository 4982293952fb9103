// Stand-in for Microsoft.AspNetCore.Hosting.WindowsServices, which is not served. There is no
// Windows service host here, so RunAsService runs the web host in the foreground.
namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}
