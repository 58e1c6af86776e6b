/*
 * Declares a marker attribute with no data, allowed once on any kind of target and not inherited.
 */
using System;
using PMAdapterInterface.environment;
using PMAdapterInterface.portfolio;

namespace PMAdapterInterface.commands
{
	[AttributeUsage( AttributeTargets.All,
		             Inherited = false,
		             AllowMultiple = false )]
	internal sealed class CalcModeDependenceAttribute : Attribute
	{
		public CalcModeDependenceAttribute()
		{
		}
	}
}
