/*
 * Shows the object's description text in the label, with no extra validity check.
 */
using AM.MetaSystem;
using TMPro;
using MetaModel;
using UnityEngine;
using Utils;

public class MetaGeneralDescriptionView : MetaGenericSingleLabelView<string>
{
	protected override MetaProperty<string> DisplayedProperty => MetaProperties.Description;
}
