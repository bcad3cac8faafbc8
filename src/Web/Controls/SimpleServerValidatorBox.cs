/*
 * Box form of the server validator: an error info box driven by a synchronous or asynchronous
 * delegate. ValidateAsync prefers the async delegate, then the synchronous one, and keeps the
 * result. Rendering reads that result, hiding the box when valid or adding the message otherwise.
 * Since the kept result starts as valid, a box that is never validated renders hidden.
 */
using System;
using System.Threading.Tasks;

namespace Privobex.Web.Controls
{
    public sealed class SimpleServerValidatorBox : InfoBox, ISimpleValidator
    {
        private readonly Func<ValidationResults> serverValidate;
        private readonly Func<Task<ValidationResults>> serverValidateAsync;

        public SimpleServerValidatorBox(Func<ValidationResults> serverValidate)
            : this()
        {
            // A null delegate throws here; the private constructor only sets the error box type.
            this.serverValidate = serverValidate ?? throw new ArgumentNullException(nameof(serverValidate));
        }
        public SimpleServerValidatorBox(Func<Task<ValidationResults>> serverValidateAsync)
            : this()
        {
            this.serverValidateAsync = serverValidateAsync ?? throw new ArgumentNullException(nameof(serverValidateAsync));
        }

        private ValidationResults validationResults = true;

        private SimpleServerValidatorBox()
        {
            this.BoxType = InfoBoxType.Error;
        }

        protected internal override Task BeforeWriteHtmlAsync()
        {
            if (this.validationResults.IsValid)
            {
                this.Visible = false;
            }
            else
            {
                this.Controls.Add(this.validationResults.Message);
            }

            return base.BeforeWriteHtmlAsync();
        }
        async Task<ValidationResults> ISimpleValidator.ValidateAsync()
        {
            if (this.serverValidateAsync != null)
                this.validationResults = await this.serverValidateAsync();
            else if (this.serverValidate != null)
                this.validationResults = this.serverValidate();
            else
                this.validationResults = true;
            return this.validationResults;
        }
    }
}
