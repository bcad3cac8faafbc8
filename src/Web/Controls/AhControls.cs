/*
 * Flattens arbitrary content into a control collection and turns elements into modal links. Every
 * Add overload ends in ExpandAndAddContent, which picks an action by runtime type: controls are
 * added directly, an attribute is applied to the element that owns the collection, strings become
 * literals, control sequences are copied without their nulls, other sequences are recursed item by
 * item, and anything else is added as its ToString text. The ToModalLink overloads share Modalize,
 * which hooks the element's AttributeMunge event so the modal onclick script is written into the
 * attributes each time they are munged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

#nullable enable

namespace Privobex.Web.Controls
{
    public static class AhControls
    {
        /// <summary>
        /// Calls with one to four items bind to these fixed overloads rather than the params forms,
        /// so no array is built; items are expanded in argument order.
        /// </summary>
        public static void Add(this ICollection<ISimpleControl> controls, object? content) 
            => ExpandAndAddContent(controls, content);
        public static void Add(this ICollection<ISimpleControl> controls, object? content1, object? content2)
        {
            ExpandAndAddContent(controls, content1);
            ExpandAndAddContent(controls, content2);
        }
       public static void Add(this ICollection<ISimpleControl> controls, object? content1, object? content2, object? content3)
        {
            ExpandAndAddContent(controls, content1);
            ExpandAndAddContent(controls, content2);
            ExpandAndAddContent(controls, content3);
        }
       public static void Add(this ICollection<ISimpleControl> controls, object? content1, object? content2, object? content3, object? content4)
        {
            ExpandAndAddContent(controls, content1);
            ExpandAndAddContent(controls, content2);
            ExpandAndAddContent(controls, content3);
            ExpandAndAddContent(controls, content4);
        }
        /// <summary>
        /// A null array adds nothing; each element is expanded in order, and nested arrays are
        /// flattened recursively.
        /// </summary>
        public static void Add(this ICollection<ISimpleControl> controls, params object?[]? content) 
            => ExpandAndAddContent(controls, content);
        public static void Add(this ICollection<ISimpleControl> controls, params ReadOnlySpan<object?> content) 
            => ExpandAndAddContent(controls, content);
        /// <summary>
        /// Unlike string content passed to Add, a null or empty literal is skipped rather than
        /// added; writeEncoded is handed to LiteralHtml unchanged.
        /// </summary>
        public static void AddLiteral(this ICollection<ISimpleControl> controls, string? literalText, bool writeEncoded = true)
        {
            ArgumentNullException.ThrowIfNull(controls, nameof(controls));

            if (!string.IsNullOrEmpty(literalText))
            {
                controls.Add(new LiteralHtml(literalText, writeEncoded));
            }
        }

        /// <summary>
        /// Adds items exactly as they come, nulls included, and treats a null sequence as empty.
        /// </summary>
        public static void AddRange<TControl>(this ICollection<ISimpleControl> controls, IEnumerable<TControl>? items) where TControl : ISimpleControl
        {
            ArgumentNullException.ThrowIfNull(controls, nameof(controls));

            foreach (var control in items ?? [])
            {
                controls.Add(control);
            }
        }

        /// <summary>
        /// Case order matters: string is tested before the non-generic IEnumerable case, which
        /// would otherwise split it into one literal per character. An attribute whose collection
        /// has no attribute-accessor owner falls through to the cases below.
        /// </summary>
        public static void ExpandAndAddContent(ICollection<ISimpleControl> controls, object? content)
        {
            ArgumentNullException.ThrowIfNull(controls, nameof(controls));

            if (content == null)
                return;

            switch (content)
            {
                case ISimpleControl c:
                    controls.Add(c);
                    break;
                // An attribute in the content is applied to the element that owns the collection.
                case ElementAttribute a when controls is SimpleControlCollection { Owner: System.Web.UI.IAttributeAccessor owner }:
                    a.SetOnAccessor(owner);
                    break;
                case string s:
                    // An empty string still adds an empty literal here, unlike AddLiteral and the
                    // default case.
                    controls.Add(new LiteralHtml(s));
                    break;
                case IEnumerable<ISimpleControl> enumerable:
                    // Null entries are skipped, and nothing is flattened further, since each item
                    // is already a control.
                    foreach (var c in enumerable)
                        if (c != null)
                            controls.Add(c);
                    break;
                case System.Collections.IEnumerable items:
                    // Each item goes back through this method, so an array holding a string, a
                    // control and a number adds a literal, the control and the number's text.
                    foreach (var item in items)
                        ExpandAndAddContent(controls, item);
                    break;
                default:
                    // Other values such as numbers render as their ToString text; null or empty
                    // text adds nothing.
                    var s2 = content.ToString();
                    if (!string.IsNullOrEmpty(s2))
                        controls.Add(new LiteralHtml(s2));
                    break;
            }
        }
        public static void ExpandAndAddContent(ICollection<ISimpleControl> controls, object?[]? content)
        {
            ArgumentNullException.ThrowIfNull(controls, nameof(controls));

            if (content == null) return;
            foreach(var item in content)
            {
                AhControls.ExpandAndAddContent(controls, item);
            }
        }
        /// <summary>
        /// Same as the array overload; an empty span adds nothing.
        /// </summary>
        public static void ExpandAndAddContent(ICollection<ISimpleControl> controls, ReadOnlySpan<object?> content)
        {
            ArgumentNullException.ThrowIfNull(controls, nameof(controls));

            foreach(var item in content)
            {
                AhControls.ExpandAndAddContent(controls, item);
            }
        }


        /// <summary>
        /// Each call subscribes one more AttributeMunge handler and returns the same element, so it
        /// can be chained.
        /// </summary>
        public static TElement ToModalLink<TElement>(this TElement element) where TElement : Element
            => Modalize(element);
        public static TElement ToModalLink<TElement>(this TElement element, bool refreshOnClose) where TElement : Element
            => Modalize(element, refreshOnClose: refreshOnClose);
        public static TElement ToModalLink<TElement>(this TElement element, string? redirectToOnClose) where TElement : Element
            => Modalize(element, redirectToOnClose: redirectToOnClose);
        public static TElement ToModalLink<TElement>(this TElement element, PartialRenderDirective updateOnClose) where TElement : Element
            => Modalize(element, updateOnClose: updateOnClose);

        private static TElement Modalize<TElement>(
            TElement element,
            bool refreshOnClose = false,
            string? redirectToOnClose = null,
            PartialRenderDirective updateOnClose = default)
            where TElement : Element
        {
            // Options are rebuilt from the captured arguments on every munge, and at most one is
            // written: refreshOnClose wins, then a non-empty redirectToOnClose, then updateOnClose
            // targets. With none of these, the options object is {}.
            element.AttributeMunge += (s, e) =>
            {
                var options = new JsonObject();
                if (refreshOnClose)
                {
                    options.Add("refreshOnClose", true);
                }
                else if (!string.IsNullOrEmpty(redirectToOnClose))
                {
                    options.Add("redirectToOnClose", redirectToOnClose);
                }
                else if (updateOnClose.HasTargets)
                {
                    options.Add("updateOnClose", new JsonArray([.. updateOnClose.GetTargetIds().Select(i => JsonValue.Create(i))]));
                }

                var attributes = e.Attributes;
                // The modal call is appended after any existing onclick script, ended with a
                // semicolon, and only once however often the element renders. Because it returns,
                // the link's default navigation depends on AhModal.Create's result.
                var modal = "return AhModal.Create(this, " + options.ToJsonString() + ");";
                var onclick = attributes["onclick"];
                if (onclick?.EndsWith(modal) != true)
                    attributes["onclick"] = (string.IsNullOrEmpty(onclick) ? onclick : onclick.TrimEnd(';') + ";") + modal;
            };

            return element;
        }
    }
}
