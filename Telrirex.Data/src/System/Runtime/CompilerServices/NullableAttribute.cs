/*
 * Declares the nullable-annotation attribute in its standard namespace so nullable reference type
 * annotations can be recorded. Each byte describes one type position: 0 oblivious, 1 not
 * annotated, 2 annotated.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
namespace System.Runtime.CompilerServices;

[ExcludeFromCodeCoverage]
[DebuggerNonUserCode]
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
internal sealed class NullableAttribute : Attribute
{
	public readonly byte[] NullableFlags;

	/// <summary>
	/// A single flag applies to every position of the type.
	/// </summary>
	public NullableAttribute(byte flag)
	{
		NullableFlags = new byte[1] { flag };
	}

	/// <summary>
	/// One flag per type position, in order; the array reference is stored as passed.
	/// </summary>
	public NullableAttribute(byte[] flags)
	{
		NullableFlags = flags;
	}
}
