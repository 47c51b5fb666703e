/*
 * Refresh sources for a meta text view: Object, Runtime or Update.
 */
using UnityEngine;

public enum MetaTextViewRefreshType
{
	Object,
	Runtime,
	Update
}
