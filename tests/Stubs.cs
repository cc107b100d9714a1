/*
 * Locates the solution folder and runs child processes with Stubs.Bin in front of PATH and set as
 * LD_LIBRARY_PATH, plus one extra environment variable, returning the child's exit code.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Security.Tests
{
    /// <summary>Runs the programs as their callers do, with the stand-ins of stubs/bin on PATH and LD_LIBRARY_PATH.</summary>
    internal static class Stubs
    {
        internal static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        internal static readonly string Bin = Path.Combine(Root, "stubs", "bin");

        private static string FindRoot(string folder)
        {
            // Climbs parent folders until one holds Security.sln. The trailing '/' is trimmed so
            // GetDirectoryName moves up a level instead of only dropping the slash. Above the
            // filesystem root the folder becomes null and Path.Combine throws.
            return File.Exists(Path.Combine(folder, "Security.sln")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }

        internal static int Run(string exePath, string environmentName, string environmentValue, params string[] args)
        {
            // Each argument is wrapped in quotes with inner quotes escaped by a backslash, so
            // in"staller is passed as "in\"staller".
            var startInfo = new ProcessStartInfo(exePath, string.Join(" ", Array.ConvertAll(args, a => "\"" + a.Replace("\"", "\\\"") + "\"")))
            {
                // Shell execution must be off for the EnvironmentVariables settings below to reach
                // the child.
                UseShellExecute = false
            };
            startInfo.EnvironmentVariables["PATH"] = Bin + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            startInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = Bin;
            startInfo.EnvironmentVariables[environmentName] = environmentValue;
            using (var process = Process.Start(startInfo))
            {
                // The wait has no timeout, so a child that never exits blocks the test.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
