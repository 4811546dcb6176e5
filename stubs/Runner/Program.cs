// Stand-in for the game's host process: sets BepInEx up, builds the scene, loads the plug-ins and plays a script.
using System;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;

namespace Runner
{
    /// <summary>A script line that cannot be done.</summary>
    internal sealed class ScriptException : Exception
    {
        public ScriptException(string message) : base(message)
        {
        }
    }

    /// <summary>Entry point: <c>Runner [--root DIR] [script]</c> (root: "run"; script: standard input).</summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string root = "run";
            string path = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--root" && i + 1 < args.Length)
                {
                    root = args[++i];
                }
                else
                {
                    path = args[i];
                }
            }
            Paths.SetRoot(root);
            Script script = new Script();
            // "Jotunn installed": its assembly is loaded before the plug-ins
            GC.KeepAlive(Jotunn.Managers.ItemManager.Instance);
            Chainloader.Start();
            Script.Frame();

            bool failed = false;
            int number = 0;
            using TextReader reader = path != null ? new StreamReader(path) : Console.In;
            for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
            {
                number++;
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                try
                {
                    script.Run(line);
                }
                catch (ScriptException e)
                {
                    Console.WriteLine("error: line " + number + ": " + e.Message);
                    failed = true;
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: line " + number + ": " + line + ": " + e);
                    failed = true;
                }
            }
            return failed ? 1 : 0;
        }
    }
}
