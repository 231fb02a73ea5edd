// Stand-in of the marketplace web server: `dotnet run --project stubs/Server [-- --urls URL] [--seed FILE]`
// serves the app on http://127.0.0.1:5180/ (its App.config SiteUrl) until Ctrl+C.
using System;
using System.Threading.Tasks;

namespace quavelix.Server
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            var options = new MarketServerOptions { Verbose = true, UseConsoleLifetime = true };
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                string Value(string name) =>
                    arg.StartsWith(name + "=", StringComparison.Ordinal) ? arg.Substring(name.Length + 1)
                    : i + 1 < args.Length ? args[++i]
                    : throw new ArgumentException(name + " needs a value");

                if (arg == "--urls" || arg.StartsWith("--urls=", StringComparison.Ordinal))
                    // Kestrel's form allows a list; the stand-in serves the first address.
                    options.Url = Value("--urls").Split(';')[0];
                else if (arg == "--seed" || arg.StartsWith("--seed=", StringComparison.Ordinal))
                    options.SeedPath = Value("--seed");
                else if (arg == "--quiet")
                    options.Verbose = false;
                else
                {
                    Console.Error.WriteLine("Usage: Server [--urls http://127.0.0.1:PORT/] [--seed seed.json] [--quiet]");
                    return 2;
                }
            }

            MarketServer started;
            try
            {
                started = await MarketServer.StartAsync(options).ConfigureAwait(false);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            catch (System.IO.IOException e)
            {
                // Most often the port is taken (another stand-in already runs).
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            await using var server = started;
            Console.WriteLine("Marketplace stand-in on " + server.Url + " (Ctrl+C stops it)");
            await server.WaitForShutdownAsync().ConfigureAwait(false);
            return 0;
        }
    }
}
