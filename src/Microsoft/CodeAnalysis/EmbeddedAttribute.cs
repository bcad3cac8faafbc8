/*
 * Empty marker attribute, applicable once per target to most type and member kinds and not
 * inherited. It holds no data and matters only to code that looks for it.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Interface | AttributeTargets.Enum | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
	internal sealed class EmbeddedAttribute : Attribute
	{
	}
}
