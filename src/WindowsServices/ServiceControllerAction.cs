using System.Runtime.Versioning;

namespace Privobex.WindowsServices;

/// <summary>
/// Represents an action performed by the service controller in the event of a failure.
/// </summary>
[SupportedOSPlatform("windows")]
[Undisclosed]
public struct ServiceControllerAction : IEquatable<ServiceControllerAction>
{
    /// <summary>
    /// Delay is kept as whole milliseconds in an int, so any fraction of a millisecond is dropped.
    /// </summary>
    private ServiceControllerActionType type;
    private int delay;

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceControllerAction"/> struct.
    /// </summary>
    /// <param name="type">Type of action.</param>
    /// <param name="delay">Time to wait before performing this action.</param>
    public ServiceControllerAction(ServiceControllerActionType type, TimeSpan delay)
    {
        // Negative delays and delays above int.MaxValue milliseconds, roughly 24.8 days, are
        // rejected.
        if (delay.TotalMilliseconds < 0 || delay.TotalMilliseconds > int.MaxValue)
            throw new ArgumentOutOfRangeException(nameof(delay));

        this.type = type;
        this.delay = (int)delay.TotalMilliseconds;
    }

    /// <summary>
    /// Gets the type of action.
    /// </summary>
    public ServiceControllerActionType Type => this.type;
    /// <summary>
    /// Gets or sets the time to wait before the action.
    /// </summary>
    public TimeSpan Delay
    {
        get => new(0, 0, 0, 0, this.delay);
        set
        {
            if (value.TotalMilliseconds < 0 || value.TotalMilliseconds > int.MaxValue)
                throw new ArgumentOutOfRangeException();

            this.delay = (int)value.TotalMilliseconds;
        }
    }

    public bool Equals(ServiceControllerAction other) => this.type == other.type && this.delay == other.delay;

    public override bool Equals(object? obj) => obj is ServiceControllerAction action && this.Equals(action);
    /// <summary>
    /// The type goes into the high byte and the delay is XORed in, so large delays can collide with
    /// other types; that only affects hashing, not equality.
    /// </summary>
    public override int GetHashCode() => ((int)this.type << 24) ^ this.delay;
    public override string ToString() => this.Type switch
    {
        ServiceControllerActionType.None => "Do nothing",
        ServiceControllerActionType.Reboot => $"Restart the computer after {this.Delay}",
        ServiceControllerActionType.Restart => $"Restart the service after {this.Delay}",
        ServiceControllerActionType.RunCommand => $"Run the specified command after {this.Delay}",
        _ => "Unknown",
    };

    public static bool operator ==(ServiceControllerAction action1, ServiceControllerAction action2) => action1.Equals(action2);
    public static bool operator !=(ServiceControllerAction action1, ServiceControllerAction action2) => !action1.Equals(action2);
}
