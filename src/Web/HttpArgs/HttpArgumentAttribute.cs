using System;

#nullable enable

namespace Privobex.Web.HttpArgs;

/// <summary>
/// Only one per property. Subclasses set how a property value is read from a request and written
/// back into a URL.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public abstract class HttpArgumentAttribute : Attribute
{
    protected HttpArgumentAttribute()
    {
    }

    /// <summary>
    /// False by default. Callers can use it to decide whether a missing value is an error.
    /// </summary>
    public bool IsOptional { get; set; } = false;

    /// <summary>
    /// Extracts the value from the <see cref="AhHttpContext"/> and converts it to the correct type.
    /// </summary>
    /// <param name="argumentName">The name given from <see cref="System.Reflection.PropertyInfo"/>.Name.</param>
    /// <param name="targetType">The final type of the value.  This ex value may contain parameters for that can be used for custom conversion.</param>
    /// <param name="context">Provides the current request information to extract from.</param>
    /// <returns>The propery object</returns>
    /// <exception cref="HttpArgumentException">Use for cases that would O.K. exception to be made.</exception>
    protected internal abstract object? Decode(string argumentName, Type targetType, AhHttpContext context);

    /// <summary>
    /// Converts the value into the equivalent text value for the url.
    /// </summary>
    /// <param name="argumentName">The name given from <see cref="System.Reflection.PropertyInfo"/>.Name.</param>
    /// <param name="value">value which needd to be converted</param>
    /// <param name="targetUrl">Provides the Builder interface for url</param>
    /// <exception cref="HttpArgumentException">Use for cases that would O.K. exception to be made.</exception>
    protected internal abstract void Encode(string argumentName, object? value, PageFreeUrlBuilder targetUrl);
}
