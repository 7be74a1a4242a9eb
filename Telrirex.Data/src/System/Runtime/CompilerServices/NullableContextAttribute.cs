/*
 * Declares the nullable context attribute in its standard namespace. Its flag sets the default
 * nullability, with the same 0/1/2 meanings, for members of a type or method that carry no
 * NullableAttribute of their own.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
namespace System.Runtime.CompilerServices;

[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Struct | AttributeTargets.Delegate | AttributeTargets.Interface, AllowMultiple = false, Inherited = false)]
internal sealed class NullableContextAttribute : Attribute
{
	public readonly byte Flag;

	public NullableContextAttribute(byte flag)
	{
		Flag = flag;
	}
}
