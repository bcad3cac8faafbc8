/*
 * Mapping rule whose decision comes from a supplied delegate, so any predicate over the request
 * parameters can be used as a rule.
 */
using System;

namespace Privobex.Web.Handlers.Mapping
{
    public sealed class DelegatingMappingRule : IHandlerMappingRule
    {
        private CanGetHandlerDelegate canGetHandlerDelegate;

        public DelegatingMappingRule(CanGetHandlerDelegate canGetHandlerDelegate)
        {
            if (canGetHandlerDelegate == null)
                throw new ArgumentNullException(nameof(canGetHandlerDelegate));

            this.canGetHandlerDelegate = canGetHandlerDelegate;
        }

        bool IHandlerMappingRule.CanGetHandler(GetHandlerParams args)
        {
            return this.canGetHandlerDelegate(args);
        }
    }
}
