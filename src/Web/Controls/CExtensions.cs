/*
 * Extension helpers for building ASP.NET control trees add controls, literal text, HTML elements
 * and list items to collections, and they check their arguments before touching the collection.
 * Interleave and Find are lazy iterators, so their argument checks run only when enumeration
 * starts, not at the call. BindVisibility adds a private control that renders a jQuery script,
 * which toggles one control's visibility from a checkbox. IncludeClientResourceInPage hands a
 * resource to the control's page, so the control must already be on a page.
 */
using Privobex.Data;
using Privobex.Web.ClientResources;
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;

#nullable disable
namespace Privobex.Web.Controls
{
  public static class CExtensions
  {
    /// <summary>
    /// Controls are added in order, so a null or self-referencing control later in the array throws
    /// after the earlier ones are already in the collection. The self check compares each control's
    /// own child collection with the target.
    /// </summary>
    public static void Add(this ControlCollection toControl, params Control[] controls)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      if (controls == null)
        throw new ArgumentNullException(nameof (controls));
      foreach (Control control in controls)
      {
        if (control == null)
          throw new ArgumentException("Cannot add null to a control collection.");
        if (control.Controls == toControl)
          throw new InvalidOperationException("Cannot add a control to itself.");
        toControl.Add(control);
      }
    }

    public static void AddLiteral(this ControlCollection toControl, string literal)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      toControl.Add(new LiteralControl(literal));
    }

    public static void AddLiteral(this ControlCollection toControl, string literalFormatString, params object[] formatArgs)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      toControl.Add(new LiteralControl(string.Format(literalFormatString, formatArgs)));
    }

    /// <summary>
    /// innerHtml is written unencoded and must already be HTML; AddHtmlEncoded sets InnerText
    /// instead, which is HTML-encoded at render.
    /// </summary>
    public static void AddHtml(this ControlCollection toControl, string tagName, string innerHtml)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      toControl.Add(new System.Web.UI.HtmlControls.HtmlGenericControl(tagName)
      {
        InnerHtml = innerHtml
      });
    }

    public static void AddHtmlEncoded(this ControlCollection toControl, string tagName, string innerText)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      toControl.Add(new System.Web.UI.HtmlControls.HtmlGenericControl(tagName)
      {
        InnerText = innerText
      });
    }

    /// <summary>
    /// The delegate runs once; a null result throws InvalidOperationException, not the
    /// ArgumentException that the params overload throws.
    /// </summary>
    public static void Add(this ControlCollection toControl, CExtensions.CreateControl createControlDelegate)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      if (createControlDelegate == null)
        throw new ArgumentNullException(nameof (createControlDelegate));
      Control control = createControlDelegate();
      if (control == null)
        throw new InvalidOperationException("Cannot add null to a control collection.");
      toControl.Add(control);
    }

    /// <summary>
    /// Items go straight to the collection, without the null or self checks that the params
    /// overload makes.
    /// </summary>
    public static void AddRange(this ControlCollection toControl, IEnumerable<Control> controls)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      if (controls == null)
        throw new ArgumentNullException(nameof (controls));
      foreach (Control control in controls)
        toControl.Add(control);
    }

    public static void AddRange(this ListItemCollection collection, IEnumerable<ListItem> listItems)
    {
      if (collection == null)
        throw new ArgumentNullException(nameof (collection));
      if (listItems == null)
        throw new ArgumentNullException(nameof (listItems));
      foreach (ListItem listItem in listItems)
        collection.Add(listItem);
    }

    /// <summary>
    /// One separator goes between each pair and none at the ends, from one getSeparator call per
    /// gap: a, b, c gives a, sep, b, sep, c with two calls. Each call should return a new control,
    /// since one instance can sit in only one collection.
    /// </summary>
    public static IEnumerable<Control> Interleave(
      this IEnumerable<Control> controls,
      Func<Control> getSeparator)
    {
      if (controls == null)
        throw new ArgumentNullException(nameof (controls));
      if (getSeparator == null)
        throw new ArgumentNullException(nameof (getSeparator));
      bool first = true;
      foreach (Control control in controls)
      {
        if (!first)
          yield return getSeparator();
        else
          first = false;
        yield return control;
      }
    }

    /// <summary>
    /// Direct TControl children come first, then each child's subtree is searched in order the same
    /// way, so within each branch shallower matches come before deeper ones.
    /// </summary>
    public static IEnumerable<TControl> Find<TControl>(this ControlCollection controls) where TControl : Control
    {
      if (controls == null)
        throw new ArgumentNullException(nameof (controls));
      foreach (object obj in controls)
      {
        if (obj is TControl control)
          yield return control;
      }
      foreach (Control control in controls)
      {
        if (control.Controls.Count > 0)
        {
          foreach (TControl descendant in control.Controls.Find<TControl>())
            yield return descendant;
        }
      }
    }

    /// <summary>
    /// The script control goes into toControl, not beside the checkbox, and it reads both ClientIDs
    /// only when it renders.
    /// </summary>
    public static void BindVisibility(
      this ControlCollection toControl,
      CheckBox checkBox,
      Control boundControl)
    {
      if (toControl == null)
        throw new ArgumentNullException(nameof (toControl));
      if (checkBox == null)
        throw new ArgumentNullException(nameof (checkBox));
      if (boundControl == null)
        throw new ArgumentNullException(nameof (boundControl));
      toControl.Add(new CExtensions.VisibilityControl(checkBox, boundControl));
    }

    /// <summary>
    /// A page that is not an IClientResourceHost gets InvalidOperationException.
    /// </summary>
    public static void IncludeClientResourceInPage(this Control control, ClientResource clientResource)
    {
      if (control == null)
        throw new ArgumentNullException(nameof (control));
      if (clientResource == null)
        throw new ArgumentNullException(nameof (clientResource));
      if (control.Page == null)
        throw new InvalidOperationException("This control has not been added to a page yet.");
      if (control.Page is IClientResourceHost)
        ((IClientResourceHost) control.Page).IncludeClientResource(clientResource);
      else
        throw new InvalidOperationException("The page hosting this control does not implement IClientResourceManagerHost or IClientResourceHost.");
    }

    public delegate Control CreateControl();

    private sealed class VisibilityControl : Control
    {
      private CheckBox checkBox;
      private Control boundControl;

      public VisibilityControl(CheckBox checkBox, Control boundControl)
      {
        this.checkBox = checkBox;
        this.boundControl = boundControl;
      }

      /// <summary>
      /// On DOM ready the script binds a change handler that shows the bound control when the
      /// checkbox is checked and hides it otherwise. It then fires change once, so the starting
      /// state applies without a click.
      /// </summary>
      protected override void Render(HtmlTextWriter writer)
      {
        writer.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
        writer.RenderBeginTag(HtmlTextWriterTag.Script);
        writer.Write("$(function(){");
        writer.Write("$('#" + this.checkBox.ClientID + "').change(function(){");
        // This Write overload formats its string, so both {0} become the bound control's ClientID.
        writer.Write("if($(this).attr('checked')) $('#{0}').show(); else $('#{0}').hide();", this.boundControl.ClientID);
        writer.Write("});");
        writer.Write("$('#" + this.checkBox.ClientID + "').change();");
        writer.Write("});");
        writer.RenderEndTag();
      }
    }
  }
}
