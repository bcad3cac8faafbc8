namespace Privobex.Diagnostics;

/// <summary>
/// Receives log messages from an object that logs on its own behalf.
/// </summary>
public interface ILogSink
{
    void Log(IMessage message);
}
