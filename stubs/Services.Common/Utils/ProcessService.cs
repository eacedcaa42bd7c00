/*
 * Replacement of the shared Services.Common library (not served by any registry): runs a program
 * without a window, killing it when it outlives its time limit.
 */
using System.Diagnostics;

namespace Services.Common.Utils;

public class ProcessService : IProcessService
{
    public bool LaunchProcessSilently(string fileName, string arguments, int timeoutMs, out string output)
    {
        var startInfo = new ProcessStartInfo(fileName, arguments)
        {
            UseShellExecute = false,
            CreateNoWindow = true,
            RedirectStandardOutput = true,
        };

        using var process = Process.Start(startInfo)!;
        Task<string> reading = process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(timeoutMs))
        {
            process.Kill(true);
            process.WaitForExit();
        }

        output = reading.Result;
        return process.ExitCode == 0;
    }
}
