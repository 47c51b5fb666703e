// Stand-in for Odin Inspector's [InfoBox] (Sirenix.OdinInspector): an inspector marker only.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class InfoBoxAttribute : Attribute
	{
		public string Message;
		public InfoMessageType InfoMessageType;

		public InfoBoxAttribute(string message, InfoMessageType infoMessageType = InfoMessageType.Info)
		{
			Message = message;
			InfoMessageType = infoMessageType;
		}
	}
}
