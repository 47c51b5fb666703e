/*
 * Abstract base for validation attributes that refer to another member by name. The constructor
 * turns IncludeChildren on, while ContiniousValidationCheck stays false unless it is set as a
 * named attribute argument.
 */
using System;
using Sirenix.OdinInspector;

[DontApplyToListElements]
[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
public abstract class BaseValidationWithMemberAttribute : Attribute
{
	public string MemberName;

	public string DefaultMessage;

	public InfoMessageType MessageType;
	public bool IncludeChildren;
	public bool ContiniousValidationCheck;

	public BaseValidationWithMemberAttribute(string memberName, string defaultMessage = null, InfoMessageType messageType = InfoMessageType.Error)
	{
		MemberName = memberName;
		DefaultMessage = defaultMessage;
		MessageType = messageType;
		IncludeChildren = true;
	}
}
