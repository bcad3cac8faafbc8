namespace Privobex.WindowsServices;

/// <summary>
/// What the service controller does when a service fails (the Win32 SC_ACTION_TYPE values).
/// </summary>
public enum ServiceControllerActionType
{
    None = 0,
    Restart = 1,
    Reboot = 2,
    RunCommand = 3
}
