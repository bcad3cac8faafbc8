/*
 * Adapts a Task-returning delegate into an asynchronous request handler that just calls the
 * delegate with the context and returns its task. Whether a license and authentication are
 * required is fixed by the three-argument constructor. With the one-argument constructor, it is
 * worked out on each read from opt-out attributes on the delegate's method and its declaring type.
 */
using System.Reflection;
using Privobex.Licensing;
using Privobex.Web.PageFree;

namespace Privobex.Web.Handlers;

internal sealed class DelegatingAsyncHttpHandler : IHttpAsyncHandler, ILicenseable, IAuthenticationRequired, IDelegatingHttpHandler
{
    /// <summary>
    /// Null means no override was given, so the two properties below fall back to the attribute
    /// lookups.
    /// </summary>
    private readonly bool? licenseRequired, authenticationRequired;

    public DelegatingAsyncHttpHandler(Func<AhHttpContext, Task> processRequestDelegate) => this.Delegate = processRequestDelegate ?? throw new ArgumentNullException(nameof(processRequestDelegate));
    public DelegatingAsyncHttpHandler(Func<AhHttpContext, Task> processRequestDelegate, bool licenseRequired, bool authenticationRequired)
    {
        this.Delegate = processRequestDelegate ?? throw new ArgumentNullException(nameof(processRequestDelegate));
        this.licenseRequired = licenseRequired;
        this.authenticationRequired = authenticationRequired;
    }

    public Func<AhHttpContext, Task> Delegate { get; }

    /// <summary>
    /// Example: a method without LicenseNotRequiredAttribute, declared on a type that has it,
    /// yields false. The result is true only when neither the method nor its type carries the
    /// attribute.
    /// </summary>
    public bool LicenseRequired => this.licenseRequired ?? this.Delegate.Method.GetCustomAttribute<LicenseNotRequiredAttribute>() is null && this.Delegate.Method.DeclaringType?.GetCustomAttribute<LicenseNotRequiredAttribute>() is null;
    public bool AuthenticationRequired => this.authenticationRequired ?? this.Delegate.Method.GetCustomAttribute<AuthenticationNotRequiredAttribute>() is null && this.Delegate.Method.DeclaringType?.GetCustomAttribute<AuthenticationNotRequiredAttribute>() is null;

    MethodInfo IDelegatingHttpHandler.Method => this.Delegate.Method;

    public Task ProcessRequestAsync(AhHttpContext context)
    {
        return this.Delegate(context);
    }
}
