/*
 * Enumerates token kinds: none, object, array, number, string, boolean and null.
 */
using System;

namespace AM.SaveSystem
{
	public enum TokenType
	{
		None,
		Object,
		Array,
		Number,
		String,
		Boolean,
		Null,
	}
}
