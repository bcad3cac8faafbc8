/*
 * Holds one cookie's name, value and attributes, and turns them into ASP.NET Core CookieOptions
 * when AhHttpResponse writes its cookies.
 */
using System;
using Microsoft.AspNetCore.Http;

namespace Privobex.Web;

public sealed class AhHttpCookie(string name, string value)
{
    public string Name { get; } = name;
    public string Value { get; set; } = value;
    public bool Secure { get; set; }
    public bool HttpOnly { get; set; }
    public DateTime? Expires { get; set; }
    public string Domain { get; set; }
    public string Path { get; set; }

    internal CookieOptions GetCookieOptions()
    {
        return new CookieOptions
        {
            Domain = !string.IsNullOrEmpty(this.Domain) ? this.Domain : AhHttpContext.Current?.Request.Url.Host,
            Expires = this.Expires,
            HttpOnly = this.HttpOnly,
            Secure = this.Secure,
            Path = this.Path ?? "/"
        };
    }
}
