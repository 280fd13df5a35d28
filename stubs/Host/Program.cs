// Stands in for the phone: a console program doing what MiriNex.Android's MainActivity does on a
// device (platform, the app's dependency set-up, new App(), start) and showing it as text.
using System;
using System.Text;
using MiriNex;
using SolviTro.Core.Infraestructure.PicoIoC;

namespace Stubs.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            HostPlatform.Init();
            HostPlatform.Quit += () => Environment.Exit(0);
            HostPlatform.Loop.Invoke(() =>
            {
                DependencyProvider.Initialize(new AppDependencyConfigurator());
                new App().SendStart();
            });
            TextScreen.Run(Console.In, Console.Out);
        }
    }
}
