/*
 * Abstract base with four settings marked Persistent: a native-API switch, an optional user to
 * impersonate, and opt-outs for logging the request and the response.
 */
using Privobex.Serialization;

namespace Privobex.Web.Handlers;

[SlimSerializable]
public abstract class ApiKey
{
    [Persistent]
    public bool AllowNativeApi { get; set; }
    [Persistent]
    public string? ImpersonateUser {  get; set; }
    [Persistent]
    public bool DoNotLogRequest { get; set; }
    [Persistent]
    public bool DoNotLogResponse { get; set; }
}
