// Starts the CDN stand-in: dotnet run --project stubs/CdnServer -- <folder> <url prefix>...
// With no arguments it serves the sample CDN folder on the addresses that game/app.cfg names.
using System;
using System.IO;

public static class Program
{
    public static void Main(string[] args)
    {
        string folder = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "cdn");
        string[] prefixes = args.Length > 1 ? args[1..] : new[] { "http://localhost:18080/", "http://localhost:18081/" };
        using (new CdnServer(folder, prefixes))
        {
            Console.WriteLine("Serving {0} on {1}; Enter stops.", folder, string.Join(" ", prefixes));
            if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
