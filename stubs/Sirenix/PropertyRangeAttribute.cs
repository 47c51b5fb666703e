// Stand-in for Odin Inspector's [PropertyRange] (Sirenix.OdinInspector): an inspector marker only (it does not clamp the value).
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class PropertyRangeAttribute : Attribute
	{
		public double Min;
		public double Max;

		public PropertyRangeAttribute(double min, double max)
		{
			Min = min;
			Max = max;
		}
	}
}
