using Privobex.Data;

namespace Privobex.Web.Handlers.Api;

/// <summary>
/// What the native JSON API exposes: the stored procedures, and the database layer's output and
/// table types, whose declaring type holds the static methods that call the procedures.
/// </summary>
public sealed record NativeApiData(Type DbOutputs, Type Tables, IEnumerable<StoredProcInfo> StoredProcs);
