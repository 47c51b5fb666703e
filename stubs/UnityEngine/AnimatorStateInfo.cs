// Stand-in for Unity's AnimatorStateInfo: the state an Animator reports (Animator.GetCurrentAnimatorStateInfo).
namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		public int fullPathHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}
}
