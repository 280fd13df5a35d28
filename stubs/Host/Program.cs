// Stands in for the phone: a console program running the app on HostPlatform.
namespace Stubs.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            HostPlatform.Init();
        }
    }
}
