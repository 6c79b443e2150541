/*
 * Marks properties and fields; it carries no data and defines no behavior.
 */
using System;
namespace Halfling.PortableHashing
{
	[AttributeUsage(
		  AttributeTargets.Property
		| AttributeTargets.Field)]
	public class PortableHashAttribute : Attribute
	{

	}
}
