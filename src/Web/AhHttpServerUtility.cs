/*
 * Server helpers bound to one AhHttpContext: maps a virtual path under the content root, records a
 * transfer target and marks the current error as handled.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Privobex.Web;

public sealed class AhHttpServerUtility
{
    internal AhHttpServerUtility(AhHttpContext context)
    {
        this.Context = context ?? throw new ArgumentNullException(nameof(context));
    }

    public AhHttpContext Context { get; }

    public string MapPath(string path)
    {
        // Null when there is no IWebHostEnvironment or its content root is empty.
        var root = this.Context.NativeContext.RequestServices.GetService<IWebHostEnvironment>()?.ContentRootPath;
        if (string.IsNullOrEmpty(root))
            return null;

        // Leading slashes are trimmed so Path.Combine keeps the root; "/a/b.txt" becomes
        // root/a/b.txt with the platform separator.
        return System.IO.Path.Combine(root, path.TrimStart('/').Replace('/', System.IO.Path.DirectorySeparatorChar));
    }
    /// <summary>
    /// Only records the handler on the context; nothing runs here.
    /// </summary>
    public void Transfer(IHttpAsyncHandler handler, bool preserveForm) => this.Context.TransferTarget = handler;
    public void ClearError() => this.Context.ErrorHandled = true;
}
