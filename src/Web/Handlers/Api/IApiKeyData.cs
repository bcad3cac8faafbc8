namespace Privobex.Web.Handlers.Api;

/// <summary>
/// A stored API key: its settings, as persisted <see cref="ApiKey"/> XML.
/// </summary>
public interface IApiKeyData
{
    string ApiKey_Configuration { get; }
}
