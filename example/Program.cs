/*
 * Collects each line of redirected standard input as a command, falling back to "wait 2" and
 * "dump" when there are none. It runs them in order on one Host built on ./game under the working
 * directory, and disposes the Host at the end.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZalraRo.Example
{
    /// <summary>dotnet run --project example [-- --no-optional-mods] [-- -nographics] &lt; commands</summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var lines = new List<string>();
            if (System.Console.IsInputRedirected)
                for (string line; (line = System.Console.In.ReadLine()) != null;) lines.Add(line);
            if (lines.Count == 0) lines.AddRange(new[] { "wait 2", "dump" });
            using var host = new Host(Path.Combine(Directory.GetCurrentDirectory(), "game"),
                !args.Contains("--no-optional-mods"), args.Contains("-nographics"));
            foreach (string line in lines) host.Run(line);
        }
    }
}
