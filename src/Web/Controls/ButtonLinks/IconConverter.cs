/*
 * Converts icon values to and from text and design-time code for control properties. ConvertFrom
 * takes a "Package.IconName" string, loads the nested type named by the package inside the
 * TalroVelIcons class of the icons assembly, and returns the value of the public static field
 * named by the icon. ConvertTo goes the other way for InstanceDescriptor. It scans the fields of
 * every nested type for the one holding this exact icon instance, so a designer can serialize the
 * property as a reference to that field.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Globalization;
using System.Reflection;
using Privobex.Icons;

namespace Privobex.Web.Controls.ButtonLinks
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class IconConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Strings are accepted so markup attribute values such as "Pkg.Name" can be parsed by
            // ConvertFrom.
            if (sourceType == typeof(string))
                return true;

            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // InstanceDescriptor support lets design-time serialization emit a reference to the
            // static field that holds the icon.
            if (destinationType == typeof(InstanceDescriptor))
                return true;

            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(InstanceDescriptor))
            {
                var icon = (Icon)value;

                // Passing true makes GetType throw if the assembly or type cannot be loaded,
                // instead of returning null.
                var type = Type.GetType("Privobex.Icons.TalroVelIcons,PrivobexIcons", true);
                foreach (var nestedType in type.GetNestedTypes())
                {
                    foreach (var field in nestedType.GetFields())
                    {
                        // Matching is by reference, so only the instance stored in a field is
                        // found; an equal but separate Icon object falls through to the base
                        // conversion.
                        if (field.GetValue(null) == (object)icon)
                        {
                            return new InstanceDescriptor(field, null);
                        }
                    }
                }
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null)
            {
                return null;
            }

            // Splitting with a limit of 2 keeps everything after the first dot in the icon name:
            // "A.B.C" gives package "A" and icon "B.C".
            var parts = value.ToString().Split(new char[] { '.' }, 2);
            if (parts.Length < 2)
            {
                throw new InvalidOperationException($"{nameof(IconConverter)} requires the Icon to be specified as PackageName.IconName, e.g. Virtuallnk.Alert");
            }

            string package = parts[0];
            string iconName = parts[1];

            // The "+" separator is reflection syntax for a nested type, so package "A" resolves to
            // the class nested in TalroVelIcons named A.
            string typeName = "Privobex.Icons.TalroVelIcons+" + package + ",PrivobexIcons";
            var iconField = Type.GetType(typeName, true).GetField(iconName);
            if (iconField == null)
            {
                throw new InvalidOperationException($"Could not find icon field \"{iconName}\" in type \"{typeName}\"");
            }

            // A field that exists but holds null or a non-Icon value is reported separately from a
            // missing field.
            var icon = iconField.GetValue(null) as Icon;
            if (icon == null)
            {
                throw new InvalidOperationException($"Icon field found in type \"{typeName}\", but could not instantiate field \"{iconName}\" as an Icon");
            }

            return icon;
        }
    }
}
