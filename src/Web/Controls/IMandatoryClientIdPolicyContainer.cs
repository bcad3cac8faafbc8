namespace Privobex.Web.Controls;

/// <summary>
/// A control whose client ID the page generates when <see cref="IsIdRequired"/> is true.
/// </summary>
public interface IMandatoryClientIdPolicyContainer
{
    string ID { get; set; }
    bool? IsIdRequired { get; }
}
