/*
 * Validation attribute naming another member; all its settings go unchanged to the base
 * constructor.
 */
using Sirenix.OdinInspector;

public class RequiredIfAttribute : BaseValidationWithMemberAttribute
{
    public RequiredIfAttribute(string memberName, string defaultMessage = null, InfoMessageType messageType = InfoMessageType.Error) :
		base(memberName, defaultMessage, messageType)
	{
	}
}
