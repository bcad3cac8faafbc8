namespace Privobex.Web.Handlers.Api;

/// <summary>
/// What <see cref="ApiKeySecuredHandler"/> logs of an API request.
/// </summary>
public sealed record LogRequestInput(
    string KeyText,
    DateTimeOffset TimeStamp,
    string RequestUrl,
    string RequestMethod,
    string RequestIPAddress,
    int ResponseCode,
    byte[]? ResponseBody,
    byte[]? RequestBody);
