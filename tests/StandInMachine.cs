using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests
{
    /// <summary>
    /// A fresh copy of the sample machine (stubs/machine) that AlbeRix is started on through the
    /// README's start script, stubs/start.
    /// </summary>
    internal sealed class StandInMachine : IDisposable
    {
        public static readonly string Root = FindRoot();

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "alberix-" + Guid.NewGuid().ToString("N"));

        public StandInMachine()
        {
            string source = Path.Combine(Root, "stubs", "machine");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Folder + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        private static string FindRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "NetworkTools.slnx")))
            {
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }

        /// <summary>
        /// Starts AlbeRix with the arguments, types input at its prompts and returns the exit code
        /// and what it printed; a run that does not end within a minute is killed and fails.
        /// </summary>
        public (int ExitCode, string Output) Answer(string input, params string[] args)
        {
            ProcessStartInfo start = new ProcessStartInfo("bash", string.Join(" ", new[] { Path.Combine(Root, "stubs", "start") }.Concat(args).Select(a => "'" + a.Replace("'", "'\\''") + "'")))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables["ALBERIX_MACHINE"] = Folder;
            using (Process process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEndAsync();
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException("AlbeRix did not end: " + output.Result);
                }
                return (process.ExitCode, output.Result + error.Result);
            }
        }

        public (int ExitCode, string Output) Run(params string[] args) => Answer("", args);

        public string Read(string file) => File.ReadAllText(Path.Combine(Folder, file));

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
