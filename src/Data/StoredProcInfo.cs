namespace Privobex.Data;

/// <summary>
/// A row that describes a stored procedure of the native API.
/// </summary>
public sealed class StoredProcInfo
{
    public string StoredProc_Name { get; set; } = string.Empty;
    public YNIndicator Internal_Indicator { get; set; }
    public string? Description_Text { get; set; }
    public string? Remarks_Text { get; set; }
    public string? OutputPropertyNames_Csv { get; set; }
}
