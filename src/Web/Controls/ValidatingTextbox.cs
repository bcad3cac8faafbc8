/*
 * Extends the ASP.NET TextBox with validators built once as child controls from properties set
 * before Init, and adds a second rendering path for use without a page. Inside a page, OnInit
 * calls EnsureChildControls and CreateChildControls adds required, data-type, pattern and custom
 * validators. Render then writes the box, those validators and an autocomplete script. Without a
 * page, WriteHtml collects every attribute in Attributes and writes an input or textarea through
 * SlimHtmlTextWriter, ending with the same script. Validator defaults registered per validator
 * type are shared by every instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privobex.Serialization;
using Privobex.Web.ClientResources;
using Privobex.Web.Controls.Bootstrap;
using Privobex.Web.Handlers;
using TalroVel.Util;

namespace Privobex.Web.Controls
{
    /// <summary>
    /// An enhanced Textbox control that can be validated on the server as well as on the client
    /// and is fully customizable (unlike the default ASP.NET validators).
    /// </summary>
    public class ValidatingTextBox : TextBox, ISimpleValidatorEx, IMandatoryClientIdPolicyContainer
    {
        /// <summary>
        /// Maps a validator type to its defaults delegate. The whole map is replaced under the lock
        /// rather than changed in place, so CreateValidator reads it without locking and sees
        /// either the old map or the new one.
        /// </summary>
        private static Dictionary<Type, Delegate> setValidatorPropertiesDelegates = new Dictionary<Type, Delegate>();
        private static readonly object ValidatorUpdateLock = new object();
        private bool required;
        private string validationExpression;
        private ValidationDataType type;
        /// <summary>
        /// Set only when CreateChildControls runs with a page. After that the setters that shape
        /// validators throw, because the validators already exist and would not pick up a change.
        /// </summary>
        private bool childControlsCreated = false;

        /// <summary>
        /// Subscribers are copied to a CustomValidator when child controls are built, and
        /// ISimpleValidator.Validate also invokes them directly.
        /// </summary>
        private event ServerValidateEventHandler serverValidate;

        public ValidatingTextBox()
        {
            // Writes autocomplete=off into Attributes before ControlDefaulter.InitializeControl
            // receives the instance.
            this.AllowBrowserAutoComplete = false;

            ControlDefaulter.InitializeControl(this);
        }

        /// <summary>Occurs when the text box's value is validated on the server.</summary>
        /// <remarks>This event must be subscribed to before the Text box's child controls are created, 
        /// or an InvalidOperationException will thrown when this even is subscribed to.</remarks>
        public event ServerValidateEventHandler ServerValidate
        {
            add
            {
                if (this.childControlsCreated)
                    throw new InvalidOperationException("This event may only be subscribed to before child controls have been created.");

                this.serverValidate += value;
            }
            remove
            {
                this.serverValidate -= value;
            }
        }

        /// <summary>
        /// The text to be displayed when the text box is empty.
        /// </summary>
        public string DefaultText { get; set; }

        /// <summary>
        /// Defaults to an asterisk. It becomes each validator's Text and the message of a failed
        /// Validate.
        /// </summary>
        private string validatorText = "*";
        /// <summary>
        /// Gets or sets the text to display when validation fails.
        /// </summary>
        /// <remarks>
        /// This property must be set before the textbox's child controls are created,
        /// or else an InvalidOperationException will be thrown.
        /// </remarks>
        public string ValidatorText
        {
            get
            {
                return this.validatorText;
            }
            set
            {
                if (this.childControlsCreated)
                    throw new InvalidOperationException("This property may only be set before child controls have been created.");

                this.validatorText = value;
            }
        }

        /// <summary>
        /// Copied into each validator's Display when the validator is created.
        /// </summary>
        private ValidatorDisplay validatorDisplay = ValidatorDisplay.Dynamic;
        public ValidatorDisplay ValidatorDisplay
        {
            get
            {
                return this.validatorDisplay;
            }
            set
            {
                if (this.childControlsCreated)
                    throw new InvalidOperationException("This property may only be set before child controls have been created.");

                this.validatorDisplay = value;
            }
        }
        /// <summary>
        /// When true, CreateChildControls adds a RequiredFieldValidator.
        /// </summary>
        public bool Required
        {
            get
            {
                return this.required;
            }
            set
            {
                if (this.childControlsCreated)
                    throw new InvalidOperationException("This property may only be set before child controls have been created.");

                this.required = value;
            }
        }
        /// <summary>
        /// A non-empty pattern adds a RegularExpressionValidator. The same pattern is also exposed
        /// as ISimpleValidationExpression.Pattern.
        /// </summary>
        public string ValidationExpression
        {
            get
            {
                return this.validationExpression;
            }
            set
            {
                if (this.childControlsCreated)
                    throw new InvalidOperationException("This property may only be set before child controls have been created.");

                this.validationExpression = value;
            }
        }
        /// <summary>
        /// Any type other than String adds a CompareValidator that runs a data-type check. Integer
        /// and Double also get a keypress filter in AddAttributesToRender.
        /// </summary>
        public ValidationDataType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                if (this.childControlsCreated)
                    throw new InvalidOperationException("This property may only be set before child controls have been created.");

                this.type = value;
            }
        }

        /// <summary>
        /// An enumerable set of values that will be used to autocomplete the input box.
        /// </summary>
        public IEnumerable<string> AutoCompleteValues { get; set; }

        /// <summary>
        /// Whether to allow the browser to autocomplete the text according to its default behavior.
        /// </summary>
        public bool AllowBrowserAutoComplete
        {
            // Any value other than "off" counts as allowed, including a missing attribute, which
            // reads as null.
            get { return this.Attributes["autocomplete"] != "off"; }
            set { this.Attributes["autocomplete"] = value ? "on" : "off"; }
        }

        /// <summary>
        /// Hidden or disabled boxes stay out of post processing.
        /// </summary>
        bool ISimplePostControl.IsParticipatingInPost => this.Visible && this.Enabled;

        /// <summary>
        /// Adds the specified delegate to this TextBox, using jQuery Validate to client-side validate the specified input.
        /// </summary>
        /// <param name="setValidatorPropertiesDelegate">The method that will initialize the specified validators.</param>
        /// <remarks>
        /// <para>This method should be called once in an OnInit event on a per-control basis.
        /// If called multiple times on the same control, unexpected behavior may result.</para>
        /// 
        /// <para>Example:
        /// <code>
        /// txtMyControl.SetValidatorDefaultProperties&lt;RangeValidator&gt;(validator => {
        ///     validator.MinimumValue = "1";
        ///     validator.MaximumValue = "10";
        ///     validator.Type = ValidationDataType.Integer;
        /// });
        /// </code></para>
        /// </remarks>
        public static void SetValidatorDefaultProperties<TValidator>(Action<TValidator> setValidatorPropertiesDelegate) where TValidator : BaseValidator
        {
            if (setValidatorPropertiesDelegate == null)
                throw new ArgumentNullException(nameof(setValidatorPropertiesDelegate));

            // Copies the map, adds the entry to the copy and then swaps the reference. The
            // collection initializer calls Add, so registering the same validator type a second
            // time throws ArgumentException.
            lock (ValidatorUpdateLock)
                setValidatorPropertiesDelegates = new Dictionary<Type, Delegate>(setValidatorPropertiesDelegates) { { typeof(TValidator), setValidatorPropertiesDelegate } };
        }

        protected virtual TValidator CreateValidator<TValidator>() where TValidator : BaseValidator, new()
        {
            // The box's ID becomes ControlToValidate, which is why CreateChildControls calls
            // EnsureID before creating any validator.
            var validator = new TValidator()
            {
                Text = this.ValidatorText,
                Display = this.ValidatorDisplay,
                ControlToValidate = this.ID,
                CssClass = "validating-textbox-error"
            };

            var validatorType = validator.GetType();
            var stack = new Stack<Delegate>(10);
            // Walks from the concrete type up through each BaseValidator ancestor and pushes any
            // registered delegate. Popping then runs them base-first, so defaults for a derived
            // type override those for its base. For RangeValidator, delegates are found in the
            // order RangeValidator, BaseCompareValidator, BaseValidator and run in the reverse
            // order.
            while (typeof(BaseValidator).IsAssignableFrom(validatorType))
            {
                var del = setValidatorPropertiesDelegates.GetValueOrDefault(validatorType);
                if (del != null)
                    stack.Push(del);

                validatorType = validatorType.BaseType;
            }

            while (stack.Count > 0)
            {
                var del = stack.Pop();
                // DynamicInvoke is needed because the map holds Action delegates of different
                // types. Settings applied after this method returns, such as Type and Operator on
                // the CompareValidator, overwrite anything a delegate set.
                del.DynamicInvoke(validator);
            }

            return validator;
        }

        protected override void CreateChildControls()
        {
            // Without a page no validators are built and the flag stays false, so the guarded
            // setters stay usable on the WriteHtml path.
            if (this.Page == null)
                return;

            this.childControlsCreated = true;

            // ControlToValidate needs a non-null ID, so the ID is ensured before any validator is
            // created.
            this.EnsureID();
            if (this.Required)
                this.Controls.Add(this.CreateValidator<RequiredFieldValidator>());

            if (this.Type != ValidationDataType.String)
            {
                var compareValidator = this.CreateValidator<CompareValidator>();
                compareValidator.Type = this.Type;
                compareValidator.Operator = ValidationCompareOperator.DataTypeCheck;
                this.Controls.Add(compareValidator);
            }


            if (!string.IsNullOrEmpty(this.ValidationExpression))
            {
                var regexpValidator = this.CreateValidator<RegularExpressionValidator>();
                regexpValidator.ValidationExpression = this.ValidationExpression;
                this.Controls.Add(regexpValidator);
            }

            // Only subscribers present at this point reach the CustomValidator. The add accessor
            // therefore refuses later subscriptions, which this copy would miss.
            if (this.serverValidate != null)
            {
                var customValidator = this.CreateValidator<CustomValidator>();
                customValidator.ServerValidate += this.serverValidate;
                this.Controls.Add(customValidator);
            }

        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Creates the validators during Init, so the guarded properties and the ServerValidate
            // event must be set before this point, for example in markup.
            this.EnsureChildControls();
        }
        protected override void OnPreRender(EventArgs e)
        {
            if (this.Visible && this.AutoCompleteValues != null)
            {
                // Adds TalroVelCR.jqui_core to the page whenever AutoCompleteValues is set, which
                // is the case in which PostRender can write its autocomplete call.
                this.IncludeClientResourceInPage(TalroVelCR.jqui_core);
            }
            base.OnPreRender(e);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            if (Type == ValidationDataType.Integer || Type == ValidationDataType.Double)
            {
                // Appended to any existing onkeypress script, once however often the box renders.
                // Codes up to 31 (control keys) and the digits 48–57 are allowed. Double also
                // allows 46, the period.
                var filter = "var c = event.which || event.keyCode; return " + (Type == ValidationDataType.Integer ? "c <= 31 || (c >= 48 && c <= 57)" : "c <= 31 || c == 46 || (c >= 48 && c <= 57)") + ";";
                var onkeypress = this.Attributes["onkeypress"];
                if (onkeypress == null || !onkeypress.EndsWith(filter))
                    this.Attributes["onkeypress"] = onkeypress + filter;
            }

            // The default text goes out as the HTML placeholder attribute, never as the value.
            if (!string.IsNullOrWhiteSpace(this.DefaultText))
            {
                this.Attributes["placeholder"] = this.DefaultText;
            }

            //If we are in a normal html context, this.Page will be null, which means we need to set the rows attribute to size the text area correctly
            if (this.Page != null)
            {
                base.AddAttributesToRender(writer);
            }
            else
            {
                // Keeps at least two rows. With Rows unset (0), Math.Max(2, 0) writes rows="2".
                this.Attributes["rows"] = Math.Max(2, this.Rows).ToString();
            }

        }
        protected override void Render(HtmlTextWriter writer)
        {
            // A hidden box renders nothing, including its validators and script.
            if (!this.Visible)
                return;

            base.Render(writer);

            // The validator children render directly after the input element.
            this.RenderChildren(writer);

            // Wraps the page writer at its current indent, so the script is written by the same
            // PostRender that the WriteHtml path uses.
            using (var renderer = new SlimHtmlTextWriter(writer, writer.Indent))
                this.PostRender(renderer);
        }

        protected virtual void PostRender(SlimHtmlTextWriter writer)
        {
            List<string> autoCompleteValues = null;
            if (this.AutoCompleteValues != null)
            {
                // Copied once so the enumerable is read a single time and its count can be
                // checked.
                autoCompleteValues = new List<string>(this.AutoCompleteValues);
            }

            // A non-blank DefaultText alone produces only an empty ready handler. The autocomplete
            // call is added only when there is at least one value.
            if (!string.IsNullOrWhiteSpace(this.DefaultText) || (autoCompleteValues != null && autoCompleteValues.Count > 0))
            {
                writer.Write("<script type=\"text/javascript\">");
                writer.Write("$(function(){");

                if (autoCompleteValues != null && autoCompleteValues.Count > 0)
                {
                    writer.Write("$('#{0}').autocomplete(", this.ClientID);
                    // Writes the options as JSON. With minLength 0, the focus handler's
                    // empty-string search opens the full list as soon as the box gets focus.
                    JavaScript.WriteJson(
                        writer,
                        new
                        {
                            source = autoCompleteValues,
                            minLength = 0
                        }
                    );
                    writer.Write(").focus(function(){ $(this).autocomplete('search',''); });");
                }

                writer.Write("});");
                writer.Write("</script>");
            }

        }

        #region IValidator Members

        string ISimpleValidationExpression.FieldName { get; }
        /// <summary>
        /// A cast by numeric value, so each ValidationDataType member maps to the ValidationType
        /// member with the same underlying number.
        /// </summary>
        ValidationType ISimpleValidationExpression.Type => (ValidationType)this.Type;

        string ISimpleValidationExpression.Pattern => this.ValidationExpression;
        int? ISimpleValidationExpression.MaxLength => this.MaxLength;
        Func<string, ValidationResults> ISimpleValidatorEx.ServerValidate { get; set; }

        string ISimpleValidatorEx.Value
        {
            get => this.Text;
            set => this.Text = value;
        }

        /// <summary>
        /// Gets or sets whether to perform server-side validation if the value is <see langword="null"/> or empty.
        /// </summary>
        public bool ServerValidateIfNullOrEmpty { get; set; }

        string ISimpleValidationExpression.Message => this.ValidatorText;

        /// <summary>
        /// A hidden box always passes. Otherwise DoValidate's result stands, unless it passed and a
        /// ServerValidate subscriber sets IsValid to false, in which case a failure carrying
        /// ValidatorText replaces it.
        /// </summary>
        ValidationResults ISimpleValidator.Validate()
        {
            if (!this.Visible)
                return new ValidationResults(true);

            var baseResult = this.DoValidate();
            if (baseResult.IsValid)
            {
                var sargs = new ServerValidateEventArgs(this.Text, true);
                this.serverValidate?.Invoke(this, sargs);
                if (!sargs.IsValid)
                {
                    baseResult = new ValidationResults(false, this.ValidatorText);
                }
            }

            // Stores the outcome as JSON in a data attribute, so it is written out with the
            // element's other attributes on the next render.
            this.Attributes["data-ahvalidationresults"] = JavaScript.ToJson(baseResult);
            return baseResult;
        }

        #endregion

        #region ISimplePostControl

        /// <summary>
        /// On the slim path the posted value arrives as a string and goes straight into Text.
        /// </summary>
        void ISimplePostControl.SetValue(string value)
        {
            this.Text = value;
        }
        void ISimplePostControl.ProcessValidPost()
        {
        }
        /// <summary>
        /// Separate from ID. WriteHtml writes it as the name attribute, so it must match the field
        /// name the form posts back.
        /// </summary>
        string ISimplePostControl.Key { get; set; }
        #endregion

        #region IMandatoryClientIdPolicyContainer
        /// <summary>
        /// Reports that an ID is required. The script in PostRender looks the element up by
        /// ClientID.
        /// </summary>
        bool? IMandatoryClientIdPolicyContainer.IsIdRequired => true;
        #endregion

        #region ISimpleControl
        void ISimpleControl.WriteHtml(SlimHtmlTextWriter writer)
        {
            this.WriteHtml(writer);
        }
        protected virtual void WriteHtml(SlimHtmlTextWriter writer)
        {
            // With no page, AddAttributesToRender never uses its writer, so null is passed. It
            // still adds the keypress filter, the placeholder and the rows attribute.
            this.AddAttributesToRender(null);

            this.AddValidatorAttribute();

            if (!string.IsNullOrEmpty(this.ID))
            {
                this.Attributes["id"] = this.ID;
            }
            this.Attributes["name"] = ((ISimplePostControl)this).Key;

            if (this.TextMode != TextBoxMode.MultiLine && this.TextMode != TextBoxMode.Password)
            {
                // Password boxes never echo their text back, and multi-line boxes carry their text
                // in the element body instead.
                this.Attributes["value"] = this.Text;
            }

            if (!this.Enabled)
            {
                this.Attributes["disabled"] = "disabled";
            }


            if (this.TextMode == TextBoxMode.MultiLine)
            {
                // The writer's previous DisableFormatting value is saved and restored, so the
                // change applies only while the textarea is written.
                var preexisting = writer.DisableFormatting;

                writer.DisableFormatting = true;
                writer.WriteStartTag("textarea");
                foreach (string key in this.Attributes.Keys)
                {
                    writer.WriteAttribute(key, this.Attributes[key]);
                }

                // The text is encoded into the element body instead of a value attribute.
                writer.WriteEncodedText(this.Text);
                writer.WriteEndTag();
                writer.DisableFormatting = preexisting;
            }
            else
            {
                writer.WriteStartTag("input");
                // The start tag stays open until WriteEndTag, so setting type here still reaches
                // the attribute loop below.
                if (this.TextMode == TextBoxMode.Password)
                {
                    this.Attributes["type"] = "password";
                }
                else
                {
                    this.Attributes["type"] = "text";
                    this.Attributes["value"] = this.Text;
                }

                foreach (string key in this.Attributes.Keys)
                {
                    writer.WriteAttribute(key, this.Attributes[key]);
                }

                writer.WriteEndTag();
            }

            // Ends with the same autocomplete script as the page's Render path.
            this.PostRender(writer);
        }

        /// <summary>
        /// Lists TalroVelCR.jqui_core for every instance, whether or not autocomplete values are
        /// set.
        /// </summary>
        public virtual IEnumerable<ClientResource> GetClientResources()
        {
            return new[] { TalroVelCR.jqui_core };
        }
        #endregion
    }
}
