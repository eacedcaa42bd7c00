/*
 * Replacement of the shared Services.Common library (not served by any registry): runs a program
 * without a window and collects its output.
 */
namespace Services.Common.Utils;

public interface IProcessService
{
    /// <summary>
    /// Runs the program, waits at most timeoutMs for it, and returns true when it exited with code 0.
    /// </summary>
    bool LaunchProcessSilently(string fileName, string arguments, int timeoutMs, out string output);
}
