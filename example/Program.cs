// The example host's start: dotnet run --project example [-- --config DIR] [--script FILE] [--headless]
//   [--nd-version V] [--no-nd] [--language NAME] [--pov]. Reads one command a line (see Host.Run) and prints what happens.
using System;
using System.IO;

namespace Example
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // The config folder defaults to "config" under the current directory; --config is made
            // absolute.
            var options = new Host.Options { Config = Path.Combine(Directory.GetCurrentDirectory(), "config") };
            string script = null;
            // An option that takes a value reads the next argument and skips past it.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--config": options.Config = Path.GetFullPath(args[++i]); break;
                    case "--script": script = args[++i]; break;
                    case "--headless": options.Headless = true; break;
                    case "--nd-version": options.NdVersion = args[++i]; break;
                    case "--no-nd": options.WithoutNd = true; break;
                    case "--language": options.Language = args[++i]; break;
                    case "--pov": options.Pov = true; break;
                    // An unknown option ends the run with code 2 before any game starts.
                    default: System.Console.Error.WriteLine("Unknown option " + args[i]); return 2;
                }
            }

            var host = Host.Start(options);
            // Commands come from the script file when one is given, else from standard input.
            TextReader input = script != null ? new StreamReader(script) : System.Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                // Blank lines and lines starting with # are skipped without being echoed.
                if (line.Length == 0 || line.StartsWith("#")) continue;
                // Each command is echoed with "> " so the transcript pairs it with its output.
                System.Console.WriteLine("> " + line);
                string output = host.Run(line);
                if (output.Length > 0) System.Console.WriteLine(output);
                // Lines after a quit are never read.
                if (host.Quit) break;
            }
            // When the input ends without a quit, one is run, so every run ends through the same
            // quit command.
            if (!host.Quit) host.Run("quit");
            return 0;
        }
    }
}
