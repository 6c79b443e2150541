/*
 * Marks classes and structs; it carries no data and defines no behavior of its own.
 */
using System;

namespace Halfling.PortableHashing
{
	[AttributeUsage(
		  AttributeTargets.Class
		| AttributeTargets.Struct)]
	public class AutoPortableHashableAttribute : Attribute
	{
		
	}
}
