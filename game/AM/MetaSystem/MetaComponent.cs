using AM.SaveSystem;
using System.Reflection;
using UnityEngine.Scripting;

namespace AM.MetaSystem
{
	/// <summary>
	/// Abstract class for creating meta system components. Handles singleton logic internally.
	/// Note that when you create a modded version of an already existing meta component, use MetaID to override.
	/// </summary>
	/// <typeparam name="T">Type of meta component to create.</typeparam>
	public abstract class MetaComponent<T> : Singleton<T>, IMetaComponent, ISavable
		where T : Singleton<T>
	{
		/// <summary>
		/// The ID is the runtime type name. A subclass therefore gets its own ID unless it keeps
		/// the original type's name.
		/// </summary>
		public string MetaID => GetType().Name;

		public virtual bool Serialize(IArchive archive)
		{
			return MetaReflection.Serialize(this, archive);
		}

		/// <summary>
		/// Components are parented under the MetaManager through EarlyInstance.
		/// </summary>
		protected override UnityEngine.Transform ParentContainer => Singleton<MetaManager>.EarlyInstance.transform;

		/// <summary>
		/// Preserve keeps these hooks from being stripped. They are found only by name through
		/// reflection.
		/// </summary>
		[Preserve]
		protected virtual void OnLoadedDynamic(MetaManager meta)
		{
		}

		[Preserve]
		protected virtual void OnBeforeFinalize(MetaManager meta)
		{
		}
	}

	internal static class IMetaComponentExtensions
	{
		public static void CallOnLoadedDynamic(this IMetaComponent component, MetaManager meta)
		{
			CallMethod("OnLoadedDynamic", component, meta);
		}
		public static void CallOnBeforeFinalize(this IMetaComponent component, MetaManager meta)
		{
			CallMethod("OnBeforeFinalize", component, meta);
		}

		/// <summary>
		/// Looks up a non-public instance method that takes exactly one MetaManager. If none is
		/// found, nothing is called.
		/// </summary>
		private static void CallMethod(string methodName, IMetaComponent component, MetaManager meta)
		{
			var methodInfo =
				component.GetType().GetMethod(methodName,
					BindingFlags.NonPublic | BindingFlags.Instance,
					null,
					CallingConventions.Any,
					new[] { typeof(MetaManager) },
					null);

			if (methodInfo != null)
			{
				methodInfo.Invoke(component, new object[] { meta });
			}
		}
	}
}
