/*
 * Shows a server-side validation failure as an error info block. ValidateAsync runs the async
 * delegate if one was given, otherwise the synchronous one, and stores the result.
 * BeforeWriteHtmlAsync then hides the block when the result is valid, or adds the result's message
 * as content. ValidateAsync must run before rendering, because the stored result starts as valid.
 */
using System;
using System.Threading.Tasks;

namespace Privobex.Web.Controls
{
    public sealed class SimpleServerValidator : InfoBlock, ISimpleValidator
    {
        private readonly Func<ValidationResults> serverValidate;
        private readonly Func<Task<ValidationResults>> serverValidateAsync;

        public SimpleServerValidator(Func<ValidationResults> serverValidate)
            : this()
        {
            // Each public constructor requires its delegate; the private one only sets the error
            // style.
            this.serverValidate = serverValidate ?? throw new ArgumentNullException(nameof(serverValidate));
        }
        public SimpleServerValidator(Func<Task<ValidationResults>> serverValidateAsync)
            : this()
        {
            this.serverValidateAsync = serverValidateAsync ?? throw new ArgumentNullException(nameof(serverValidateAsync));
        }

        private ValidationResults validationResults = true;

        private SimpleServerValidator()
        {
            this.BlockType = InfoBlockType.Error;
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
