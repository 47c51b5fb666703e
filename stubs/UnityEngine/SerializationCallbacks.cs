// Stand-in for Unity's ISerializationCallbackReceiver: the hooks an object offers around its serialization.
namespace UnityEngine
{
	public interface ISerializationCallbackReceiver
	{
		void OnBeforeSerialize();
		void OnAfterDeserialize();
	}
}
