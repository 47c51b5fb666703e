/*
 * Attribute storing a count, a comparison operator and a message for count validation. The
 * constructor does not set ContiniousValidationCheck, so it is false unless given as a named
 * argument.
 */
using System;
using Sirenix.OdinInspector;

[DontApplyToListElements]
[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
public class ValidateCountAttribute : Attribute
{
	public int Count;

	public string DefaultMessage;

	public InfoMessageType MessageType;
	public bool ContiniousValidationCheck;

	public Operators Operator;

	public ValidateCountAttribute(int count, Operators compareOperator, string defaultMessage = null, InfoMessageType messageType = InfoMessageType.Error)
	{
		Operator = compareOperator;
		Count = count;
		DefaultMessage = defaultMessage;
		MessageType = messageType;
	}
}
