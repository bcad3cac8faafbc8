namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// Represents an action executed as a result of a command
    /// </summary>
    /// <returns>The return number should serve as the exit code of the application</returns>
    public delegate int ConsoleActionDelegate();
}
