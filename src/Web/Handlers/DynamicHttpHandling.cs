using System.Collections.Frozen;
using System.Collections.Immutable;
using System.Reflection;
using Privobex.Licensing;
using Privobex.Web.PageFree;

namespace Privobex.Web.Handlers;

/// <summary>
/// Provides the ability to dynamically modify the behavior of the Web Application.
/// </summary>
public sealed class DynamicHttpHandling : IHttpHandlerFactory
{
    /// <summary>
    /// Replaced as a whole under syncLock and never changed in place, so readers can iterate it
    /// without locking.
    /// </summary>
    private static ImmutableArray<HandlerWithPredicate> handlerWithPredicates = [];
    /// <summary>
    /// Starts empty; an empty set means every assembly is allowed, see IsDelegateHandlingAssembly.
    /// </summary>
    private static FrozenSet<string> delegateHandlerAssemblies = FrozenSet.Create(default(ReadOnlySpan<string>));
    private static readonly Lock syncLock = new();

    /// <summary>
    /// Indicates whether the requested URL indicates a call to a delegated Ajax method.
    /// </summary>
    /// <returns>
    /// True if the request is to a delegated Ajax method.
    /// </returns>
    public static bool IsProcessRequestDelegatedRequest(AhHttpContext ctx) => DynamicDelegateHandler.IsDelegated(ctx);

    /// <summary>
    /// Adds a handler to the list of custom handlers responsible for performing additional request processing workflows.
    /// </summary>
    /// <param name="handler">Handler to add.</param>
    public static void AddHandler(Handler handler) => AddHandlerWithPredicate(handler);
    /// <summary>
    /// Adds a delegate handler to the list of custom handlers responsible for performing additional request processing workflows.
    /// </summary>
    /// <param name="handlerDelegate">Delegate to add.</param>
    public static void AddHandler(Func<GetHandlerParams, IHttpAsyncHandler> handlerDelegate) => AddHandlerWithPredicate(new Handler(a => handlerDelegate(a)));
    /// <summary>
    /// Adds a handler to the list of custom handlers responsible for performing additional request processing workflows.
    /// </summary>
    /// <param name="predicate">Predicate method used to indicate to use the handler.</param>
    /// <param name="handler">Handler to add.</param>
    public static void AddHandler(Func<GetHandlerParams, bool> predicate, Handler handler) => AddHandlerWithPredicate(handler, predicate);
    /// <summary>
    /// Adds a delegate handler to the list of custom handlers responsible for performing additional request processing workflows.
    /// </summary>
    /// <param name="predicate">Predicate method used to indicate to use the handler.</param>
    /// <param name="handlerDelegate">Delegate to add.</param>
    public static void AddHandler(Func<GetHandlerParams, bool> predicate, Func<GetHandlerParams, IHttpAsyncHandler> handlerDelegate) => AddHandlerWithPredicate(new Handler(a => handlerDelegate(a)), predicate);
    /// <summary>
    /// Adds an assembly, by the unqualified name, whose methods can be invoked via the delegated web method handler.
    /// </summary>
    /// <param name="assemblyNames">Unqualified name of the assembly.</param>
    /// <remarks>
    /// While no assembly has been added, methods of any assembly may be invoked; after the first call,
    /// only methods of the added assemblies may be invoked.
    /// </remarks>
    public static void AddDelegateHandlingAssembly(params ReadOnlySpan<string> assemblyNames)
    {
        // Writers build a new set and swap the reference under the lock, so concurrent adds are
        // not lost.
        using (syncLock.EnterScope())
        {
            // Duplicate names are collapsed when the frozen set is created.
            delegateHandlerAssemblies = FrozenSet.Create<string>([.. delegateHandlerAssemblies, .. assemblyNames]);
        }
    }
    /// <summary>
    /// Adds an assembly whose methods can be invoked via the delegated web method handler.
    /// </summary>
    /// <param name="assembly">Assembly to add to the method invocation list.</param>
    /// <remarks>
    /// While no assembly has been added, methods of any assembly may be invoked; after the first call,
    /// only methods of the added assemblies may be invoked.
    /// </remarks>
    public static void AddDelegateHandlingAssembly(Assembly assembly)
    {
        ArgumentNullException.ThrowIfNull(assembly);
        var assemblyName = assembly.GetName().Name;
        // Wraps the single name in a one-element span so the span overload does the merge.
        AddDelegateHandlingAssembly(new ReadOnlySpan<string>(in assemblyName));
    }

    internal static bool IsDelegateHandlingAssembly(string assemblyName)
    {
        var assemblies = delegateHandlerAssemblies;
        // Empty set allows any assembly; once any name is added, only listed names pass.
        return assemblies.Count == 0 || assemblies.Contains(assemblyName);
    }

    /// <summary>
    /// Custom handlers run in registration order and the first non-null result wins; the built-in
    /// delegate handler is only tried after all of them.
    /// </summary>
    internal static IHttpAsyncHandler? GetHandler(AhHttpContext context, string requestType, string url, string pathTranslated)
    {
        var args = new GetHandlerParams(context, requestType, url, pathTranslated);
        foreach (var handlerWithPredicate in handlerWithPredicates)
        {
            // A null predicate means the handler is always asked.
            if (handlerWithPredicate.Predicate is null || handlerWithPredicate.Predicate(args))
            {
                var handler = handlerWithPredicate.Handler.GetHttpHandler(args);
                if (handler != null)
                    return handler;
            }
        }
        if (DynamicDelegateHandler.IsDelegated(context))
            return DynamicDelegateHandler.Instance.GetHttpHandler(args);

        return null;
    }
    IHttpAsyncHandler? IHttpHandlerFactory.GetHandler(AhHttpContext context, string requestType, string url, string pathTranslated)
    {
        // A handler already set on the context takes precedence over the registered list.
        return context.Handler ?? GetHandler(context, requestType, url, pathTranslated);
    }

    private static void AddHandlerWithPredicate(Handler handler, Func<GetHandlerParams, bool>? predicate = null)
    {
        ArgumentNullException.ThrowIfNull(handler);

        using (syncLock.EnterScope())
        {
            // Compares by reference, so registering the same Handler instance twice throws, even
            // with a different predicate.
            if (handlerWithPredicates.Any(h => h.Handler == handler))
                throw new ArgumentException("Cannot add the same handler.");

            // Copy-on-write: the new array is one longer with the new entry last, keeping order of
            // registration.
            handlerWithPredicates = [.. handlerWithPredicates, new HandlerWithPredicate(predicate, handler)];
        }
    }

    private readonly record struct HandlerWithPredicate(Func<GetHandlerParams, bool>? Predicate, Handler Handler);
}

public sealed class GetHandlerEventArgs(GetHandlerParams handlerParams) : EventArgs
{
    public GetHandlerParams Params { get; } = handlerParams;
    public Handler? Handler { get; set; }
    public IHttpAsyncHandler? HttpHandler { get; set; }
}

public sealed class GetHandlerParams(AhHttpContext context, string requestType, string url, string pathTranslated)
{
    public AhHttpContext Context { get; } = context;
    public string RequestType { get; } = requestType;
    public string Url { get; } = url;
    public string PathTranslated { get; } = pathTranslated;
}

#nullable restore
/// <summary>
/// Either pass a delegate to a constructor or override GetHttpHandler; the protected constructor
/// throws when asked for a handler otherwise.
/// </summary>
public class Handler
{
    /// <summary>
    /// Gets the handler that will process a request for a particular URL.
    /// </summary>
    private Func<GetHandlerParams, IHttpAsyncHandler> GetHandlerDelegate { get; }

    /// <summary>
    /// To use "Handlers," you can either use one of the other constructors or override the <see cref="GetHttpHandler"/> method.
    /// </summary>
    protected Handler()
    {
        this.GetHandlerDelegate = args => throw new NotImplementedException("GetHttpHandler was not overridden and no delegates were passed into the constructor.");
    }

    public Handler(Func<GetHandlerParams, IHttpAsyncHandler> getHandlerDelegate)
    {
        ArgumentNullException.ThrowIfNull(getHandlerDelegate);
        this.GetHandlerDelegate = getHandlerDelegate;
    }

    public Handler(Action<AhHttpContext> processRequestDelegate)
    {
        ArgumentNullException.ThrowIfNull(processRequestDelegate);
        this.GetHandlerDelegate = _ => new DelegatingHttpHandler(processRequestDelegate);
    }

    public Handler(Func<AhHttpContext, Task> processRequestAsyncDelegate)
    {
        ArgumentNullException.ThrowIfNull(processRequestAsyncDelegate);
        this.GetHandlerDelegate = _ => new DelegatingAsyncHttpHandler(processRequestAsyncDelegate);
    }

    /// <summary>
    /// Returns the processor that will process the given request.
    /// </summary>
    /// <param name="args">The context, request type, URL and physical path of the request.</param>
    /// <returns>The <see cref="IHttpAsyncHandler"/> that will process the request.</returns>
    public virtual IHttpAsyncHandler? GetHttpHandler(GetHandlerParams args)
    {
        return this.GetHandlerDelegate(args);
    }
}
#nullable disable
