using System;
using System.Reflection;
using System.Text.Json;

#nullable enable

namespace Privobex.Web.HttpArgs;

/// <summary>
/// Provides the information for a given property that containes <see cref="HttpArgumentAttribute"/>s. 
/// </summary>
public sealed class HttpArgumentInfo
{
    /// <summary>
    /// Pairs a property with the single argument attribute that converts it.
    /// </summary>
    internal HttpArgumentInfo(PropertyInfo property, HttpArgumentAttribute attribute)
    {
        this.Property = property;
        this.Attribute = attribute;
    }

    /// <summary>
    /// The name of the <see cref="Property"/>.
    /// </summary>
    public string Name => this.Property.Name;

    /// <summary>
    /// The type of the property.
    /// </summary>
    public Type ArgumentType => this.Property.PropertyType;

    /// <summary>
    /// The reflection information for the property containing <see cref="Attribute"/>.
    /// </summary>
    public PropertyInfo Property { get; }

    /// <summary>
    /// The <see cref="HttpArgumentAttribute"/> providing the custom conversion.
    /// </summary>
    public HttpArgumentAttribute Attribute { get; }

    /// <summary>
    /// Reads like a declaration, for example "Int32 Id".
    /// </summary>
    public override string ToString() => this.ArgumentType.Name + " " + this.Name;
}
