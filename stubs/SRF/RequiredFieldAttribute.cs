// Stand-in for SRF's SRF.RequiredFieldAttribute: marks a serialized field that must be set in the inspector (no check here).
using System;

namespace SRF
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class RequiredFieldAttribute : Attribute
	{
	}
}
