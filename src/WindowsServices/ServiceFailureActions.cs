/*
 * Holds a service's failure-recovery settings: an optional reset period, reboot message and
 * command, plus an ordered list of controller actions. The shorter constructors pass null for the
 * values they omit.
 */
using System.Collections.ObjectModel;
using System.Runtime.Versioning;

namespace Privobex.WindowsServices;

[SupportedOSPlatform("windows")]
[Undisclosed]
public sealed class ServiceFailureActions
{
    public ServiceFailureActions(int? resetPeriod, string? rebootMessage, string? command, params ServiceControllerAction[] actions)
    {
        ArgumentNullException.ThrowIfNull(actions);

        this.ResetPeriod = resetPeriod;
        this.RebootMessage = rebootMessage;
        this.Command = command;
        // The actions are copied into a new list before being wrapped, so later changes to the
        // caller's array do not show here.
        this.Actions = new List<ServiceControllerAction>(actions).AsReadOnly();
    }

    public ServiceFailureActions(int? resetPeriod, string? rebootMessage, params ServiceControllerAction[] actions) : this(resetPeriod, rebootMessage, null, actions)
    {
    }

    public ServiceFailureActions(int? resetPeriod, params ServiceControllerAction[] actions) : this(resetPeriod, null, null, actions)
    {
    }

    public int? ResetPeriod { get; }
    public string? RebootMessage { get; }
    public string? Command { get; }
    public ReadOnlyCollection<ServiceControllerAction> Actions { get; }
}
