namespace Privobex.Web.DP;

/// <summary>
/// What a page or control hands to the client's DpContext: the binder name, the view model, where
/// to post it, and the model's computed and validated properties.
/// </summary>
public sealed class DpContextInvocation
{
    public string Binder { get; set; }
    public IEnumerable<DpComputedProperty> Computeds { get; set; }
    public object Data { get; set; }
    public string PostUrl { get; set; }
    public int? RefreshInterval { get; set; }
    public string RootElementId { get; set; }
    public IEnumerable<DpValidatedProperty> Validators { get; set; }
}

/// <summary>
/// A view model property computed on the client by a script function.
/// </summary>
public sealed class DpComputedProperty
{
    public string Name { get; set; }
    public Newtonsoft.Json.Linq.JRaw Computed { get; set; }
}

/// <summary>
/// A view model property and the settings its client-side validator checks.
/// </summary>
public sealed class DpValidatedProperty
{
    public string Name { get; set; }
    public Dictionary<string, object> Validator { get; set; }
}
