/*
 * Launches the example host under dotnet, feeds it a command script on standard input and returns
 * everything it printed. Root builds a fresh temporary BepInEx folder with cfg files already in
 * place. Tests pass that folder with "--root", run a script, and then read the result back. After
 * and Count pick apart the printed output, and ConfigText reads the plugin cfg as the host left
 * it.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CalvoDex.Tests
{
    // Runs the example host in its own process, as a user would, and gives back what it printed.
    internal static class HostRun
    {
        internal static string Run(string script, params string[] args)
        {
            // host.dll is expected in the same folder as the assembly that holds
            // CalvoDexHost.Program, which is the test output folder.
            string hostDll = Path.Combine(Path.GetDirectoryName(typeof(CalvoDexHost.Program).Assembly.Location), "host.dll");
            var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            start.ArgumentList.Add(hostDll);
            // The caller's arguments come first, and "-" is always the last argument.
            foreach (string arg in args.Append("-"))
            {
                start.ArgumentList.Add(arg);
            }
            using var process = Process.Start(start);
            process.StandardInput.Write(script);
            // Closing standard input tells the host that the script has ended; without it, the
            // read below would wait forever.
            process.StandardInput.Close();
            // Standard output is read to the end before WaitForExit so that a full pipe buffer
            // cannot stall both processes.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return output;
        }

        // A BepInEx root with these cfg files (name, text) already in its config folder.
        internal static string Root(params (string file, string text)[] configs)
        {
            // Each call creates its own uniquely named temporary folder, so tests never share or
            // overwrite each other's config.
            string root = Directory.CreateTempSubdirectory("calvodex-test-").FullName;
            Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
            foreach (var (file, text) in configs)
            {
                File.WriteAllText(Path.Combine(root, "BepInEx", "config", file), text);
            }
            return root;
        }

        internal static (string file, string text) Plugin(string text) => ("odin.obdator.raja.mods.cfg", text);

        internal static string ConfigText(string root) => File.ReadAllText(Path.Combine(root, "BepInEx", "config", "odin.obdator.raja.mods.cfg"));

        // The part of the output that a command printed.
        internal static string After(string output, string command, int occurrence = 1)
        {
            int at = -1;
            for (int i = 0; i < occurrence; i++)
            {
                // Each pass finds the next echoed prompt "> command\n", starting one character
                // after the previous match, so occurrence 2 is the second time the command
                // appears.
                at = output.IndexOf("> " + command + "\n", at + 1, System.StringComparison.Ordinal);
            }
            // The section ends at the next prompt, or at the end of the output if none follows;
            // for "> a\nx\n> b" and command "a" this gives "> a\nx".
            int end = output.IndexOf("\n> ", at + 1, System.StringComparison.Ordinal);
            // An empty string comes back when the command was never echoed, so a Contains check on
            // it fails.
            return at < 0 ? "" : output.Substring(at, (end < 0 ? output.Length : end) - at);
        }

        /// <summary>
        /// The pattern is escaped, so it is matched literally, and non-overlapping matches are
        /// counted.
        /// </summary>
        internal static int Count(string text, string pattern) => Regex.Matches(text, Regex.Escape(pattern)).Count;
    }
}
