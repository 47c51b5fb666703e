// Stand-in for Odin Inspector's [ValidateInput] (Sirenix.OdinInspector): an inspector validation marker only; the
// condition names a member or is an "@" expression, which only the editor evaluates.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class ValidateInputAttribute : Attribute
	{
		public string Condition;
		public string DefaultMessage;
		public InfoMessageType MessageType;

		public ValidateInputAttribute(string condition, string defaultMessage = null, InfoMessageType messageType = InfoMessageType.Error)
		{
			Condition = condition;
			DefaultMessage = defaultMessage;
			MessageType = messageType;
		}
	}
}
