// Stand-in for Odin Inspector's [BoxGroup] (Sirenix.OdinInspector): an inspector layout marker only.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class BoxGroupAttribute : Attribute
	{
		public string GroupID;
		public bool ShowLabel;
		public bool CenterLabel;
		public float Order;

		public BoxGroupAttribute(string group, bool showLabel = true, bool centerLabel = false, float order = 0)
		{
			GroupID = group;
			ShowLabel = showLabel;
			CenterLabel = centerLabel;
			Order = order;
		}
	}
}
