using System;
using System.Diagnostics;
using System.IO;

namespace Brimevel.TabSecret.Tests
{
    /// <summary>
    /// Runs the runner in stubs/ on a script, with the plug-in in a fresh game root, as BepInEx
    /// loads it; keeps what it printed and the root's config folder.
    /// </summary>
    internal sealed class GameRun
    {
        public string Root { get; private set; }
        public string Output { get; private set; }
        public int ExitCode { get; private set; }

        /// <summary>What each "show" printed, in order.</summary>
        public string[] Shows => Output.Split("show:\n")[1..];

        public string ConfigDir => Path.Combine(Root, "BepInEx", "config");
        public string SettingsFile => Path.Combine(ConfigDir, "com.brimevel.tabsecret.cfg");

        /// <summary>A fresh root with the plug-in; <paramref name="settings"/> are written into its .cfg first.</summary>
        public static GameRun Create(string settings = null)
        {
            string root = Path.Combine(Path.GetTempPath(), "tabsecret-" + Guid.NewGuid().ToString("N"));
            string plugins = Path.Combine(root, "BepInEx", "plugins");
            Directory.CreateDirectory(plugins);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "TabSecret.dll"), Path.Combine(plugins, "TabSecret.dll"));
            GameRun run = new GameRun { Root = root };
            if (settings != null)
            {
                Directory.CreateDirectory(run.ConfigDir);
                File.WriteAllText(run.SettingsFile, settings);
            }
            return run;
        }

        /// <summary>Plays a script in a fresh root.</summary>
        public static GameRun Play(string script, string settings = null)
        {
            return Create(settings).Again(script);
        }

        /// <summary>Plays a script in this run's root (its config folder is kept).</summary>
        public GameRun Again(string script)
        {
            string file = Path.Combine(Root, "script.txt");
            File.WriteAllText(file, script);
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            start.ArgumentList.Add(RunnerPath());
            start.ArgumentList.Add("--root");
            start.ArgumentList.Add(Root);
            start.ArgumentList.Add(file);
            using (Process process = Process.Start(start))
            {
                var error = process.StandardError.ReadToEndAsync();
                Output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                ExitCode = process.ExitCode;
            }
            return this;
        }

        /// <summary>stubs/Runner's build of the same configuration as this test assembly.</summary>
        private static string RunnerPath()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string configuration = dir.Parent.Name;
            string framework = dir.Name;
            DirectoryInfo repo = dir;
            while (!File.Exists(Path.Combine(repo.FullName, "TabSecret.sln")))
                repo = repo.Parent;
            return Path.Combine(repo.FullName, "stubs", "Runner", "bin", configuration, framework, "Runner.dll");
        }
    }
}
