using System.Globalization;
using UnityEngine;

// ReSharper disable InconsistentNaming

namespace AM.Extensions
{
	public static class Vector3Extensions
	{
		public static Vector2 ToVector2XY(this Vector3 self)
		{
			return new Vector2(self.x, self.y);
		}

		public static Vector2 ToVector2XZ(this Vector3 self)
		{
			return new Vector2(self.x, self.z);
		}

		public static Vector2 ToVector2YZ(this Vector3 self)
		{
			return new Vector2(self.y, self.z);
		}

		/// <summary>
		/// A zero component in obj yields infinity or NaN for that axis, because float division
		/// does not throw.
		/// </summary>
		public static Vector3 DivideComponents(this Vector3 self, Vector3 obj)
		{
			return new Vector3(self.x / obj.x, self.y / obj.y, self.z / obj.z);
		}

		/// <summary>
		/// Like ToString, but with every digit of the components instead of two decimals.
		/// </summary>
		public static string ToStringExact(this Vector3 self)
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:R}, {1:R}, {2:R})", self.x, self.y, self.z);
		}
	}
}
