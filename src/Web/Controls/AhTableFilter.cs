namespace Privobex.Web.Controls;

/// <summary>
/// Provide common properties for filtering AhTable
/// </summary>
/// <param name="Skip">Gets the number of items removed from the table</param>
/// <param name="Take">Gets the number of items to include in the table</param>
/// <param name="OrderBy">Gets the key on which to order the table</param>
/// <param name="Descending">Gets whether the table is ordered in descending order</param>
public sealed record AhTableFilter(int? Skip = null, int? Take = null, string OrderBy = null, bool Descending = false);
