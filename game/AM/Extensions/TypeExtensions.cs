/*
 * Walks a type's base-class chain up to object and compares each generic level by its open
 * definition, so a class deriving Foo<int> matches typeof(Foo<>); interfaces are never checked.
 */
using System;

namespace AM.Extensions
{
	public static class TypeExtensions
	{
		public static bool IsSubclassOfRawGeneric(this Type type, Type genericBase)
		{
			var currentType = type;
			
			while (currentType != null && currentType != typeof (object))
			{
				var currentCheckType = currentType.IsGenericType ? currentType.GetGenericTypeDefinition() : currentType;
				if (genericBase == currentCheckType)
					return true;

				currentType = currentType.BaseType;
			}

			return false;
		}
	}
}
