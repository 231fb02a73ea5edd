// Stand-in for an Android phone (the device), its console: starts an app assembly and reads commands from stdin.
// Usage: quavelix.Device APP.dll [--data DIR] [--resources DIR]
using System;
using AndroidStandIn;

internal static class Program
{
    private static int Main(string[] args)
    {
        string app = null, data = null, resources = null;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--data": data = args[++i]; break;
                case "--resources": resources = args[++i]; break;
                default: app = args[i]; break;
            }
        }
        if (app == null)
        {
            Console.Error.WriteLine("usage: quavelix.Device APP.dll [--data DIR] [--resources DIR]");
            return 2;
        }
        using var device = new Device(data) { ResourcesDir = resources };
        Console.WriteLine("data folder: " + device.DataDir);
        Console.WriteLine(device.Start(app));
        device.Run(Console.In, Console.Out);
        return 0;
    }
}
