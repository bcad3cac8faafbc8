/*
 * Serves one ASMX service type, given directly or generated from a root namespace. On each request
 * it asks ASP.NET's WebServiceHandlerFactory for a fresh inner handler and passes the request on
 * to it. The factory's non-public CoreGetHandler method is reached through reflection.
 */
using System;
using System.Reflection;
using System.Web;
using System.Web.Services.Protocols;

#nullable disable
namespace Privobex.Web.Handlers.Api
{
  public abstract class SoapServiceHandlerBase : IHttpHandler
  {
    private readonly Type serviceType;

    protected SoapServiceHandlerBase(Type serviceType) => this.serviceType = serviceType;

    protected SoapServiceHandlerBase(string rootNamespace)
      : this(SoapServiceGenerator.GetWebServiceType(rootNamespace))
    {
    }

    /// <summary>
    /// Safe to reuse across requests, since the only state is the read-only service type.
    /// </summary>
    bool IHttpHandler.IsReusable => true;

    void IHttpHandler.ProcessRequest(HttpContext context)
    {
      // An exception raised while handling the request goes on to ASP.NET error handling.
      SoapServiceHandlerBase.CoreGetHandler(this.serviceType, context, context.Request, context.Response).ProcessRequest(context);
    }

    private static IHttpHandler CoreGetHandler(
      Type type,
      HttpContext context,
      HttpRequest request,
      HttpResponse response)
    {
      return (IHttpHandler) typeof (WebServiceHandlerFactory).GetMethod("CoreGetHandler", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(new WebServiceHandlerFactory(), new object[] { type, context, request, response });
    }
  }
}
