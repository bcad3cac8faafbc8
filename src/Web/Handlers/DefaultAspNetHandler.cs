/*
 * Picks an ASP.NET handler for each request by testing it against a table of rules built once in
 * the constructor. Each rule pairs a test on the request's URL, extension or verb with a wrapped
 * System.Web handler type. Source and config extensions get a forbidden handler, and known .axd
 * URLs, pages and services get their usual handlers. Other .axd URLs are not found, verbs other
 * than GET, HEAD or POST are refused, and an always-true rule sends the rest to the static file
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Web;
using System.Web.Handlers;
using System.Web.UI;
using Privobex.Web.Handlers.Mapping;

namespace Privobex.Web.Handlers
{
    internal sealed class DefaultAspNetHandler : Handler
    {
        private static class SystemHandlerTypes
        {
            /// <summary>
            /// Assembly.GetType returns null when System.Web has no type by that name, so these
            /// fields can be null.
            /// </summary>
            private static Type GetWebType(string typeName) => typeof(IHttpHandler).Assembly.GetType(typeName);

            public static readonly Type HttpForbiddenHandlerType = GetWebType("System.Web.HttpForbiddenHandler");
            public static readonly Type HttpNotFoundHandlerType = GetWebType("System.Web.HttpNotFoundHandler");
            /// <summary>
            /// Type.GetType returns null when the assembly or type cannot be loaded, so this tries
            /// the script services factory, then the web service factory, and finally uses the
            /// not-found handler.
            /// </summary>
            public static readonly Type ScriptHandlerFactoryType = Type.GetType("System.Web.Script.Services.ScriptHandlerFactory, System.Web.Extensions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35")
                ?? Type.GetType("System.Web.Services.Protocols.WebServiceHandlerFactory, System.Web.Services, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")
                ?? GetWebType("System.Web.HttpNotFoundHandler");

            public static readonly Type SimpleHandlerFactoryType = GetWebType("System.Web.UI.SimpleHandlerFactory");
            public static readonly Type HttpMethodNotAllowedHandler = GetWebType("System.Web.HttpMethodNotAllowedHandler");
            public static readonly Type StaticFileHandler = GetWebType("System.Web.StaticFileHandler");
        }

        /// <summary>
        /// Writes the same value into two private static fields of AssemblyResourceLoader by
        /// reflection; if either field name is missing, GetField returns null and the call throws.
        /// </summary>
        internal static void SetAssemblyResourceLoaderChecks(bool fieldValue)
        {
            typeof(AssemblyResourceLoader).GetField("_handlerExistenceChecked", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, fieldValue);
            typeof(AssemblyResourceLoader).GetField("_handlerExists", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, fieldValue);
        }

        private HandlerMap map = new HandlerMap();

        public DefaultAspNetHandler()
        {
            this.map.MapHandler(
                new ExtensionMappingRule(".asax", ".ascx", ".master", ".skin", ".browser", ".sitemap", ".config", ".cs", ".csproj", ".vb", ".vbproj", ".webinfo", ".licx", ".resx", ".resources", ".mdb", ".vjsproj", ".java", ".jsl", ".ldb", ".ad", ".dd", ".ldd", ".sd", ".cd", ".adprototype", ".lddprototype", ".sdm", ".sdmDocument", ".mdf", ".ldf", ".exclude", ".refresh", ".rules", ".aspq", ".cshtm", ".cshtml", ".vbhtm", ".vbhtml"),
                Handler.Wrap(SystemHandlerTypes.HttpForbiddenHandlerType)
            );

            // Captured by the verb rule below, which upper-cases the request type first, so "get"
            // passes and "PUT" does not.
            var allowedVerbs = new List<string> { "GET", "HEAD", "POST" };

            // Matched ignoring case, so "/webresource.axd" also reaches AssemblyResourceLoader.
            this.map.MapHandler(
                new DelegatingMappingRule(args => String.Equals(args.Url, "/WebResource.axd", StringComparison.OrdinalIgnoreCase)),
                Handler.Wrap(typeof(AssemblyResourceLoader))
            );

            // This String.Equals overload compares ordinally and is case-sensitive, so only the
            // exact "/trace.axd" matches.
            this.map.MapHandler(
                new DelegatingMappingRule(args => String.Equals(args.Url, "/trace.axd")),
                Handler.Wrap(typeof(TraceHandler))
            );

            this.map.MapHandler(
                new ExtensionMappingRule(".axd"), 
                Handler.Wrap(SystemHandlerTypes.HttpNotFoundHandlerType)
            );

            this.map.MapHandler(
                new ExtensionMappingRule(".aspx"), 
                Handler.Wrap(typeof(PageHandlerFactory))
            );

            this.map.MapHandler(
                new ExtensionMappingRule(".asmx"), 
                Handler.Wrap(SystemHandlerTypes.ScriptHandlerFactoryType)
            );

            this.map.MapHandler(
                new DelegatingMappingRule(args => !allowedVerbs.Contains(args.RequestType.ToUpperInvariant())),
                Handler.Wrap(SystemHandlerTypes.HttpMethodNotAllowedHandler)
            );

            // Always true, so any request no other rule claims gets the static file handler.
            this.map.MapHandler(
                new DelegatingMappingRule(args => true),
                Handler.Wrap(SystemHandlerTypes.StaticFileHandler)
            );
        }

        public override IHttpHandler GetHttpHandler(GetHandlerParams args)
        {
            return this.map.GetHttpHandler(args);
        }
    }
}
