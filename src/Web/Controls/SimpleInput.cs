/*
 * Obsolete text input that maps old property names onto their replacements, each getter and setter
 * forwarding to the newer member so both names share one value. Initialization keeps the old
 * synchronous hook working by running it inside the asynchronous one.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
namespace Privobex.Web.Controls
{
    [Obsolete("Use AhTextInput", true)]
    public class SimpleInput : AhTextInput
    {
        [Obsolete("Use Placeholder", true)]
        public string DefaultText
        {
            get => this.Placeholder;
            set => this.Placeholder = value;
        }

        [Obsolete("Use ValueValidationMessage", true)]
        public string ValidatorText
        {
            get => this.ValueValidationMessage;
            set => this.ValueValidationMessage = value;
        }

        [Obsolete("Unused", true)]
        public object ValidatorDisplay { get; set; }

        [Obsolete("Use Pattern", true)]
        public string ValidationExpression
        {
            get => this.Pattern;
            set => this.Pattern = value;
        }

        [Obsolete("Unused", true)]
        public static void SetValidatorDefaultProperties<TValidator>(Action<TValidator> setValidatorPropertiesDelegate)
        {

        }

        /// <summary>
        /// Holds the same delegate as GetAutoCompleteValues: it takes the typed text and the
        /// context and yields suggestions asynchronously.
        /// </summary>
        [Obsolete("Use GetAutoCompleteValues", true)]
        public Func<string, AhHttpContext, IAsyncEnumerable<string>> GetAutoCompleteValuesWithContext
        {
            get => this.GetAutoCompleteValues;
            set => this.GetAutoCompleteValues = value;
        }

        /// <summary>
        /// Empty by default; subclasses override it to do setup, which InitializeAsync below
        /// invokes.
        /// </summary>
        [Obsolete("Use InitializeAsync", true)]
        protected virtual void Initialize() { }

        protected internal override Task InitializeAsync()
        {
            // The synchronous hook runs before the base asynchronous initialization starts, so
            // anything it sets is in place by then.
            this.Initialize();
            return base.InitializeAsync();
        }


    }
}
