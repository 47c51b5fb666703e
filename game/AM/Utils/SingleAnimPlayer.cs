using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// Component that allows to play single animation on animator.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class SingleAnimPlayer : MonoBehaviour
	{
		/// <summary>
		/// Listener interface.
		/// </summary>
		public interface Listner
		{
			/// <summary>
			/// Called when animation has been ended.
			/// </summary>
			void OnAnimationEnded(SingleAnimPlayer player);
		}

		//
		// Fields
		//

		// Animator that this component reacts for
		private Animator m_animator;
		// Stored current animation origianl speed
		private float m_startAnimatorSpeed = 1f;

		// Full path of current animation
		private int m_currAnimNameHash;
		// Listener for animation events
		private Listner m_listner;
		// Flag of having animation played
		private bool m_animStarted;
		// Flag that animator has been created
		private bool m_awoken;

		//
		// Properties
		//

		/// <summary>
		/// Gets a value indicating whether there is animation playing.
		/// </summary>
		public bool IsAnimating {
			get {
				// The component's enabled flag doubles as the playing state; Update runs only
				// while a clip is playing.
				return this.enabled;
			}
		}

		#region Mono

		/// <summary>
		/// Assigns animator.
		/// </summary>
		private void Awake()
		{
			// Awake is also called from PlayAnimation, which can run before Unity awakens the
			// component; the flag makes setup happen once.
			if (this.m_awoken) {
				return;
			}

			this.m_awoken = true;
			// Disabled until a clip is played, so Update does not poll an idle animator.
			this.enabled = false;
			this.m_animator = this.gameObject.GetComponent<Animator>();
			// The original speed is stored so the speed multiplier scales it and can be undone.
			this.m_startAnimatorSpeed = this.m_animator.speed;
		}

		#endregion

		/// <summary>
		/// Plays animation with specified name.
		/// </summary>
		/// <param name="animFullPath">Full path of animation.</param>
		/// <param name="listner">Listner for animation events.</param>
		public void PlayAnimation(string animFullPath, Listner listner)
		{
			PlayAnimation(animFullPath, 1.0f, listner);
		}

		/// <summary>
		/// Plays animation with specified name.
		/// </summary>
		/// <param name="animFullPath">Full path of animation.</param>
		/// <param name="speed">Animation speed</param>
		/// <param name="listner">Listner for animation events.</param>
		public void PlayAnimation(string animFullPath, float speed, Listner listner)
		{
			this.Awake();

			this.m_listner = listner;
			// Layer 0 from normalized time 0 restarts the clip even if it is already playing.
			this.m_animator.Play(animFullPath, 0, 0f);
			this.m_currAnimNameHash = Animator.StringToHash(animFullPath);
			this.enabled = true;
			// The state switch may show up a frame later, so the clip counts as started only once
			// the animator reports its hash.
			this.m_animStarted = false;
			// Example: start speed 2 and speed 0.5 give an animator speed of 1.
			this.m_animator.speed = this.m_startAnimatorSpeed * speed;
		}

		#region Mono

		private void Update()
		{
			bool isAnimFinished = false;
			AnimatorStateInfo animStateInfo = this.m_animator.GetCurrentAnimatorStateInfo(0);

			// The hash of the given full path must match fullPathHash, so the argument must be a
			// full state path for this to match.
			if (animStateInfo.fullPathHash == this.m_currAnimNameHash) {
				this.m_animStarted = true;

				if (animStateInfo.normalizedTime >= 1f) {
					isAnimFinished = true;
				}
			} else if (this.m_animStarted) {
				// Leaving the state after it started, for example through a transition, also
				// counts as finished.
				isAnimFinished = true;
			}

			if (isAnimFinished) {
				this.m_animator.speed = 1f;
				this.enabled = false;
				this.m_animator.speed = this.m_startAnimatorSpeed;

				if (this.m_listner != null) {
					// The listener is called after the component is disabled, so it may start
					// another animation from the callback.
					this.m_listner.OnAnimationEnded(this);
				}
			}
		}

		#endregion
	}
}
