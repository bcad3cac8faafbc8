using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.Web.ClientResources
{
    public sealed class AggregateResource : ClientResource
    {
        private IEnumerable<ClientResource> dependencies;
        private string keyName;

        /// <summary>
        /// Initializes a new instance of the AggregateResource class.
        /// </summary>
        /// <param name="aggregateKeyName">Unique key for the aggregate Resource.</param>
        /// <param name="resources">A set of resources to aggregate.</param>
        public AggregateResource(string aggregateKeyName, params ClientResource[] resources)
            : base((string)null, aggregateKeyName, resources)
        {
            // Null checks run only after the base constructor has already received both arguments.
            if (aggregateKeyName == null)
                throw new ArgumentNullException("keyName");
            if (resources == null)
                throw new ArgumentNullException("resources");

            this.keyName = aggregateKeyName;
            this.dependencies = resources;
        }

        /// <summary>
        /// Gets the ClientResources that are included within this aggregate Resource.
        /// </summary>
        public IEnumerable<ClientResource> Resources
        {
            // Returns a new list on every call, so callers cannot change the stored array through
            // this property, and each read walks the dependencies again.
            get { return this.dependencies.ToList(); }
        }

        /// <summary>
        /// Writes nothing, since an aggregate only groups other resources under one key and has no
        /// markup of its own.
        /// </summary>
        internal protected override void WriteHtml(SlimHtmlTextWriter writer, ClientResourceManager manager)
        {
        }
    }
}
