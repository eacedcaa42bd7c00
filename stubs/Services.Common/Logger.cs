/*
 * Replacement of the shared Services.Common library (not served by any registry): chooses the
 * folder the log files go to.
 */
namespace Services.Common;

public static class Logger
{
    /// <summary>
    /// Name of the environment variable that holds the log folder; the Serilog settings refer to
    /// it as %LogsFolder%.
    /// </summary>
    public const string LogsFolderVariable = "LogsFolder";

    /// <summary>
    /// Creates the folder Brand/AppName/Logs under the user's local application data and publishes
    /// it through the LogsFolder environment variable, unless that variable is already set.
    /// </summary>
    public static void ConfigureLoggerFolder(string brand, string appName)
    {
        string folder = Environment.GetEnvironmentVariable(LogsFolderVariable);
        if (string.IsNullOrEmpty(folder))
        {
            string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
            folder = Path.Combine(localData, brand, appName, "Logs");
            Environment.SetEnvironmentVariable(LogsFolderVariable, folder);
        }

        Directory.CreateDirectory(folder);
    }
}
