// Does the Unity host's part: the start of the program (options, then commands from a script or standard input).
using System;
using System.Collections.Generic;
using System.IO;

namespace VoxelPlayer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataDir = Path.Combine(Directory.GetCurrentDirectory(), "PlayerData");
            Dictionary<string, string> prefs = new Dictionary<string, string>();
            string script = null;
            bool paced = true;
            for (int index = 0; index < args.Length; index++)
            {
                string option = args[index];
                if (option == "--data" && index + 1 < args.Length)
                {
                    dataDir = args[++index];
                }
                else if (option == "--pref" && index + 1 < args.Length)
                {
                    string pair = args[++index];
                    int equals = pair.IndexOf('=');
                    if (equals <= 0)
                    {
                        Console.Error.WriteLine("--pref needs KEY=VALUE: " + pair);
                        return 2;
                    }
                    prefs[pair.Substring(0, equals)] = pair.Substring(equals + 1);
                }
                else if (option == "--unpaced")
                {
                    paced = false;
                }
                else if (option.StartsWith("--"))
                {
                    Console.Error.WriteLine("usage: Player [--data DIR] [--pref KEY=VALUE]... [--unpaced] [script]");
                    return 2;
                }
                else
                {
                    script = option;
                }
            }
            TextWriter output = Console.Out;
            PlayerRunner runner = new PlayerRunner(dataDir, prefs, paced, output);
            runner.Start();
            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!runner.Execute(line))
                {
                    break;
                }
            }
            output.Flush();
            return 0;
        }
    }
}
