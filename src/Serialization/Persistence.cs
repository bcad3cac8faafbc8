/*
 * Turns an object into an Object element holding its Type and Version and one Property element per
 * non-null persistent property, recursing into nested serializable values. Reading works in
 * reverse: resolve the stored type name, check it against the requested type and the assembly
 * version, create an instance, then set each stored property that still exists. FormatValue and
 * ParseValue form a matched pair that uses the invariant culture, so text written on one machine
 * parses on another.
 */
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Privobex.Security;

namespace Privobex.Serialization;

/// <summary>
/// Persists the <see cref="PersistentAttribute"/> properties of a <see cref="SlimSerializableAttribute"/>
/// object as XML, and restores them. The XML names the concrete type, so an object can be read
/// back as any of its base types:
/// <c>&lt;Object Type="Ns.Type, AssemblyOrAlias" Version="1.0.0.0"&gt;&lt;Property Name="P"&gt;value&lt;/Property&gt;&lt;/Object&gt;</c>.
/// Encrypted properties are stored as Base64 through <see cref="Encrypter.Default"/>, and a nested
/// persistable object as a nested Object element.
/// </summary>
public static class Persistence
{
    public static string SerializeToPersistedObjectXml(object obj)
    {
        ArgumentNullException.ThrowIfNull(obj);
        // DisableFormatting leaves out indentation, so the whole object comes out as one line.
        return ToElement(obj).ToString(SaveOptions.DisableFormatting);
    }

    public static T DeserializeFromPersistedObjectXml<T>(string xml, bool ignoreVersion)
    {
        ArgumentException.ThrowIfNullOrEmpty(xml);
        return (T)FromElement(XElement.Parse(xml), typeof(T), ignoreVersion);
    }
    public static T DeserializeFromPersistedObjectXml<T>(XmlReader reader, bool ignoreVersion)
    {
        ArgumentNullException.ThrowIfNull(reader);
        return (T)FromElement(XElement.Load(reader), typeof(T), ignoreVersion);
    }

    private static XElement ToElement(object obj)
    {
        var type = obj.GetType();
        // Only the runtime type is checked, here and for each nested value in turn.
        if (type.GetCustomAttribute<SlimSerializableAttribute>() is null)
            throw new ArgumentException(type.FullName + " is not marked SlimSerializable.");

        var assembly = type.Assembly;
        // The alias, when the assembly has one, lets ResolveType find the type by it, for example
        // "Ns.Type, Alias". A missing assembly version is written as an empty string.
        var element = new XElement("Object",
            new XAttribute("Type", type.FullName + ", " + (assembly.GetCustomAttribute<AssemblyAliasAttribute>()?.Alias ?? assembly.GetName().Name)),
            new XAttribute("Version", assembly.GetName().Version?.ToString() ?? string.Empty));

        foreach (var (property, attribute) in GetPersistentProperties(type))
        {
            var value = property.GetValue(obj);
            // Null properties are left out; on reading they keep whatever value the new instance
            // starts with.
            if (value is null)
                continue;

            var item = new XElement("Property", new XAttribute("Name", property.Name));
            // Encryption is checked first, so an encrypted value is always stored as text from
            // FormatValue, even when its type is serializable.
            if (attribute.Encrypted)
                item.Value = Convert.ToBase64String(Encrypter.Default.Encrypt(Encoding.UTF8.GetBytes(FormatValue(value))));
            else if (value.GetType().GetCustomAttribute<SlimSerializableAttribute>() is not null)
                item.Add(ToElement(value));
            else
                item.Value = FormatValue(value);
            element.Add(item);
        }

        return element;
    }

    private static object FromElement(XElement element, Type expectedType, bool ignoreVersion)
    {
        var typeName = (string?)element.Attribute("Type") ?? throw new InvalidDataException("The persisted object has no type.");
        var type = ResolveType(typeName) ?? throw new InvalidDataException($"Type {typeName} could not be found.");
        // A stored derived type can be read as its base, but a stored base type cannot be read as
        // a derived one.
        if (!expectedType.IsAssignableFrom(type))
            throw new InvalidDataException($"Type {type.FullName} is not a {expectedType.FullName}.");

        var version = (string?)element.Attribute("Version");
        // The strings must match exactly. A missing Version attribute reads as null, which never
        // matches, so only ignoreVersion lets it through.
        if (!ignoreVersion && version != (type.Assembly.GetName().Version?.ToString() ?? string.Empty))
            throw new InvalidDataException($"The persisted object is version {version} of {type.FullName}.");

        var obj = SlimActivator.CreateInstance(type, true);
        var properties = GetPersistentProperties(type).ToDictionary(p => p.Property.Name);
        foreach (var item in element.Elements("Property"))
        {
            // Properties no longer present on the type are ignored.
            if (!properties.TryGetValue((string?)item.Attribute("Name") ?? string.Empty, out var p))
                continue;

            object? value;
            if (p.Attribute.Encrypted)
                value = ParseValue(Encoding.UTF8.GetString(Encrypter.Default.Decrypt(Convert.FromBase64String(item.Value))), p.Property.PropertyType);
            else if (item.Element("Object") is { } nested)
                value = FromElement(nested, p.Property.PropertyType, ignoreVersion);
            else
                value = ParseValue(item.Value, p.Property.PropertyType);
            p.Property.SetValue(obj, value);
        }

        return obj;
    }

    private static IEnumerable<(PropertyInfo Property, PersistentAttribute Attribute)> GetPersistentProperties(Type type)
    {
        // Non-public properties count too, but only those with both a getter and a setter.
        foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            if (property.GetCustomAttribute<PersistentAttribute>() is { } attribute && property.CanRead && property.CanWrite)
                yield return (property, attribute);
        }
    }

    /// <summary>
    /// Finds a type by "FullName, Assembly", where Assembly may be an <see cref="AssemblyAliasAttribute"/>
    /// alias, or by a name that a <see cref="PersistFromAttribute"/> lists.
    /// </summary>
    private static Type? ResolveType(string typeName)
    {
        // Splits at the first comma: "Ns.Type, MyLib" gives the full name "Ns.Type" and the
        // assembly "MyLib". With no comma, every loaded assembly is searched.
        var comma = typeName.IndexOf(',');
        var fullName = comma < 0 ? typeName : typeName[..comma].Trim();
        var assemblyName = comma < 0 ? null : typeName[(comma + 1)..].Trim();
        var assemblies = AppDomain.CurrentDomain.GetAssemblies();

        foreach (var assembly in assemblies)
        {
            if (assemblyName is null || assembly.GetName().Name == assemblyName || assembly.GetCustomAttribute<AssemblyAliasAttribute>()?.Alias == assemblyName)
            {
                if (assembly.GetType(fullName) is { } type)
                    return type;
            }
        }

        // Handles names that the first pass misses, such as full assembly-qualified names, whose
        // extra commas end up in assemblyName.
        if (Type.GetType(typeName) is { } loaded)
            return loaded;

        // As a last resort, looks for a type whose PersistFromAttribute lists either the whole
        // stored name or just its full name.
        foreach (var assembly in assemblies)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // The types that did load are kept, and the null entries are dropped.
                types = [.. ex.Types.OfType<Type>()];
            }
            foreach (var type in types)
            {
                if (type.GetCustomAttributes<PersistFromAttribute>().Any(a => a.OriginalTypeName == typeName || a.OriginalTypeName == fullName))
                    return type;
            }
        }

        return null;
    }

    /// <summary>
    /// byte[] must come before the IFormattable case. The "o" format for dates round-trips with the
    /// RoundtripKind parse in ParseValue.
    /// </summary>
    private static string FormatValue(object value) => value switch
    {
        byte[] bytes => Convert.ToBase64String(bytes),
        DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
        DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };

    private static object? ParseValue(string text, Type type)
    {
        // Nullable types parse as their underlying type; for example, int? parses as int.
        var target = Nullable.GetUnderlyingType(type) ?? type;
        if (target == typeof(string))
            return text;
        if (target == typeof(byte[]))
            return Convert.FromBase64String(text);
        if (target == typeof(Data.YNIndicator))
            return Data.YNIndicator.Parse(text);
        if (target == typeof(DateTime))
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        // Everything else, DateTimeOffset included, goes through the invariant converter, which
        // matches FormatValue's invariant output.
        return TypeDescriptor.GetConverter(target).ConvertFromInvariantString(text);
    }
}
