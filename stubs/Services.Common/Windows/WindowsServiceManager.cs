/*
 * Plain stand-in for the shared library's Windows service control (install, start, stop, ...):
 * these machines have no Windows service manager, so it only says which service and which command
 * it was given, and returns.
 */
namespace Services.Common.Windows;

public class WindowsServiceManager
{
    private readonly string _serviceName;

    public WindowsServiceManager(string serviceName)
    {
        _serviceName = serviceName;
    }

    public void Start(string[] args)
    {
        Console.WriteLine($"Windows service manager stand-in: service '{_serviceName}', command '{string.Join(" ", args)}'; nothing was done.");
    }
}
