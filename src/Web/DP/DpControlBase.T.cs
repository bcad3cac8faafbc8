/*
 * Typed layer of a DP control that fixes the model types for posted input and returned output.
 * Requests pass through checks and then reach the shared POST handler. The control also builds the
 * startup payload that DpControlBase serializes into script. Initialize sets a flag that
 * ProcessRequest checks right after calling it, so an override that skips base.Initialize() fails
 * there. A request must use this control's own context and the POST method, or it throws.
 */
using System;
using System.Web;

namespace Privobex.Web.DP
{
    public abstract class DpControlBase<TDataIn, TDataOut> : DpControlBase, IDpContextHost<TDataIn, TDataOut>
        where TDataIn : class, new()
        where TDataOut : class, new()
    {
        /// <summary>
        /// Lets the shared extension methods reach the context through the host interface.
        /// </summary>
        AhHttpContext IDpContextHost<TDataIn, TDataOut>.Context => this.Context;

        protected DpControlBase(Web.ClientResources.ClientResourceManager resourceManager) : base(resourceManager) { }

        private bool initialized = false;

        protected override void Initialize()
        {
            this.initialized = true;
        }
        public sealed override void ProcessRequest(AhHttpContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            // This is a reference comparison, so the context must be the very instance the control
            // resolves from its page or AhHttpContext.Current.
            if (this.Context != context)
                throw new InvalidOperationException("Cannot process a request on a different HTTPContext then the Current.");

            this.Initialize();

            if (!this.initialized)
                throw new InvalidOperationException("DpControlBase was not initialized; when overriding Initialize(), make sure to call base.Initialize()");

            if (string.Equals(context.Request.HttpMethod, "POST", StringComparison.OrdinalIgnoreCase))
                IDpContextExtensions.ProcessPostRequest(this);
            else
                throw new InvalidOperationException("Invalid request type.");
        }
        /// <summary>
        /// The default ignores the posted data and returns a fresh initial model. Subclasses
        /// override it to compute the response.
        /// </summary>
        public virtual TDataOut ProcessData(TDataIn data)
        {
            return this.CreateInitialData();
        }
        public virtual TDataOut CreateInitialData()
        {
            return new TDataOut();
        }

        public override DpContextInvocation GetDpContextInvocation()
        {
            // Computed and validation metadata come from the output model type. Data is a new
            // CreateInitialData result on each call.
            var info = DpModelInfo.Get(typeof(TDataOut));
            return new DpContextInvocation
            {
                Binder = this.GetType().Name,
                Computeds = info.Computeds,
                Data = this.CreateInitialData(),
                PostUrl = this.PostUrl,
                RefreshInterval = RefreshInterval,
                RootElementId = this.ID,
                Validators = info.Validators
            };
        }
    }
}
