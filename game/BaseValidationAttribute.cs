/*
 * Abstract base for inspector validation attributes that carry an optional ErrorMessage and an
 * InfoMessageType. The constructors that take no message type set it to Error, so Error is the
 * default severity.
 */
using System;
using Sirenix.OdinInspector;

[DontApplyToListElements]
[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
public abstract class BaseValidationAttribute : Attribute
{
	public string ErrorMessage;

	public InfoMessageType MessageType;

	public BaseValidationAttribute()
	{
		MessageType = InfoMessageType.Error;
	}

	public BaseValidationAttribute(string errorMessage, InfoMessageType messageType)
	{
		ErrorMessage = errorMessage;
		MessageType = messageType;
	}

	public BaseValidationAttribute(string errorMessage)
	{
		ErrorMessage = errorMessage;
		MessageType = InfoMessageType.Error;
	}

	public BaseValidationAttribute(InfoMessageType messageType)
	{
		MessageType = messageType;
	}
}
