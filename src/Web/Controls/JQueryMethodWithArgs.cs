/*
 * Obsolete element that only stores a target object, a jQuery method name and the arguments for
 * that method.
 */
using System;

namespace Privobex.Web.Controls
{
    [Obsolete("Use JQueryInvocation", true)]
    public sealed class JQueryMethodWithArgs : Element
    {
        public JQueryMethodWithArgs() : base("uninclused") { }

        public object Target { get; set; }
        public string JQueryMethod { get; set; }
        public object MethodArgs { get; set; }
    }
}
