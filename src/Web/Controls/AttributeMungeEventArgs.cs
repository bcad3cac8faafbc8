/*
 * Carries an element's attribute collection to AttributeMunge handlers, which edit it in place.
 */
using System;

namespace Privobex.Web.Controls
{
    public sealed class AttributeMungeEventArgs : EventArgs
    {
        public AttributeMungeEventArgs(AttributeCollection attributes)
        {
            this.Attributes = attributes;
        }

        public AttributeCollection Attributes { get; }
    }
}
