namespace Privobex.Data;

public static class DateTimeExtensions
{
    /// <summary>
    /// Returns the same date and time marked with the given kind, without converting it.
    /// </summary>
    public static DateTime SetKind(this DateTime value, DateTimeKind kind) => DateTime.SpecifyKind(value, kind);
}
