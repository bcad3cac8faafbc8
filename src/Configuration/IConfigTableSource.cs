namespace Privobex.Configuration;

/// <summary>
/// Marks a type that supplies the rows of a settings table named by <see cref="ConfigTableAttribute{TSource}"/>.
/// </summary>
public interface IConfigTableSource
{
}
