namespace Privobex.Web.DP;

/// <summary>
/// Makes a view model property computed on the client by a script expression, the body of a
/// function such as <c>return this.A() + this.B();</c>.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public sealed class DpComputedAttribute(string expression) : Attribute
{
    public string Expression { get; } = expression;
}
