/*
 * Handles a DP page's POST by reading the x-inedodp-ptype header and deserializing the request
 * body into TDataIn. It then either runs the host's ProcessData and writes the view model as JSON,
 * or runs the server validator declared for one property and writes that result as JSON. The host
 * supplies Context, and also RedirectUrl and CloseModalOptions, which are read only after
 * ProcessData returns.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web;
using Newtonsoft.Json;

namespace Privobex.Web.DP
{
    internal static class IDpContextExtensions
    {
        public static void ProcessPostRequest<TDataIn, TDataOut>(this IDpContextHost<TDataIn, TDataOut> dp)
            where TDataIn : class, new()
            where TDataOut : class, new()
        {
            var context = dp.Context;

            var requestType = context.Request.Headers["x-inedodp-ptype"];
            if (requestType == null)
                throw new InvalidOperationException("x-inedodp-ptype is missing");

            var serializer = JsonSerializer.CreateDefault();
            // The body is read before the request type is checked, so an unknown type still
            // consumes the whole body before throwing.
            var input = (TDataIn)serializer.Deserialize(new StreamReader(context.Request.InputStream), typeof(TDataIn));

            if (requestType == "default")
            {
                var output = dp.ProcessData(input);
                // Checked after ProcessData so that values it sets take effect; a redirect wins
                // over closing the modal, so at most one of the two headers is added.
                if (!string.IsNullOrEmpty(dp.RedirectUrl))
                {
                    context.Response.AddHeader("x-inedodp-redirect", dp.RedirectUrl);
                }
                else if (dp.CloseModalOptions != null)
                {
                    context.Response.AddHeader("x-inedodp-closemodal", TalroVel.Util.JavaScript.ToJson(dp.CloseModalOptions));
                }

                context.Response.ContentType = "application/json";
                serializer.Serialize(context.Response.Output, output);
            }
            else if (requestType == "validate")
            {
                var propertyName = context.Request.Headers["x-inedodp-vprop"];
                if (string.IsNullOrEmpty(propertyName))
                    throw new InvalidOperationException("x-inedodp-vprop is missing.");

                // The property and its validator are declared on TDataOut; the value is read from the
                // posted TDataIn instance's property of the same name.
                var property = typeof(TDataOut).GetProperty(propertyName);
                if (property == null)
                    throw new InvalidOperationException("Unknown x-inedodp-vprop for type: " + propertyName);

                var validateAttribute = property.GetCustomAttribute<DpValidateAttribute>();
                if (validateAttribute == null)
                        throw new InvalidOperationException("Invalid x-inedodp-vprop for type: " + propertyName);

                if (validateAttribute.ServerValidatorType == null)
                    throw new InvalidOperationException("Bad attribute on x-inedodp-vprop for type: " + propertyName);

                // The validator type needs a parameterless constructor and must implement
                // IDpServerValidator, or this line throws.
                var validator = (IDpServerValidator)Activator.CreateInstance(validateAttribute.ServerValidatorType);
                // If TDataIn has no property with this name, the validator receives null as the
                // value, but still gets the whole posted object.
                var result = validator.Validate(propertyName, typeof(TDataIn).GetProperty(propertyName)?.GetValue(input), input);

                context.Response.ContentType = "application/json";
                serializer.Serialize(context.Response.Output, result);
            }
            else
            {
                throw new InvalidOperationException("Unknown x-inedodp-ptype header: " + requestType);
            }
        }
    }
}
