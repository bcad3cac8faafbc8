/*
 * Adapts a synchronous Action into a request handler. It resolves its license and authentication
 * requirements the same way as the async variant: from constructor overrides when given, otherwise
 * by reading opt-out attributes on the method or its declaring type each time a property is read.
 */
using System.Reflection;
using Privobex.Licensing;
using Privobex.Web.PageFree;

namespace Privobex.Web.Handlers;

internal sealed class DelegatingHttpHandler : IHttpHandler, IHttpAsyncHandler, ILicenseable, IAuthenticationRequired, IDelegatingHttpHandler
{
    /// <summary>
    /// Both stay null with the one-argument constructor, and the properties then consult attributes
    /// instead.
    /// </summary>
    private readonly bool? licenseRequired, authenticationRequired;

    public DelegatingHttpHandler(Action<AhHttpContext> processRequestDelegate)
    {
        this.Delegate = processRequestDelegate ?? throw new ArgumentNullException(nameof(processRequestDelegate));
    }
    public DelegatingHttpHandler(Action<AhHttpContext> processRequestDelegate, bool licenseRequired, bool authenticationRequired)
    {
        this.Delegate = processRequestDelegate ?? throw new ArgumentNullException(nameof(processRequestDelegate));
        this.licenseRequired = licenseRequired;
        this.authenticationRequired = authenticationRequired;
    }

    public Action<AhHttpContext> Delegate { get; }

    public bool LicenseRequired => this.licenseRequired ?? this.Delegate.Method.GetCustomAttribute<LicenseNotRequiredAttribute>() is null && this.Delegate.Method.DeclaringType?.GetCustomAttribute<LicenseNotRequiredAttribute>() is null;
    /// <summary>
    /// A lambda's compiler-generated method and type rarely carry these attributes, so such
    /// handlers usually report true unless overridden.
    /// </summary>
    public bool AuthenticationRequired => this.authenticationRequired ?? this.Delegate.Method.GetCustomAttribute<AuthenticationNotRequiredAttribute>() is null && this.Delegate.Method.DeclaringType?.GetCustomAttribute<AuthenticationNotRequiredAttribute>() is null;

    MethodInfo IDelegatingHttpHandler.Method => this.Delegate.Method;

    /// <summary>
    /// Explicit implementation, reachable only through an IHttpHandler reference. It runs the
    /// delegate synchronously on the caller's thread.
    /// </summary>
    void IHttpHandler.ProcessRequest(AhHttpContext context)
    {
        this.Delegate(context);
    }
}
