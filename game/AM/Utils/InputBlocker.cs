using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// Manager that allows to block input.
	/// </summary>
	public sealed class InputBlocker : Singleton<InputBlocker>
	{
		/// <summary>
		/// Panel used for blocking input.
		/// </summary>
		[SerializeField]
		private GameObject m_blockingPanel;

		/// <summary>
		/// Collection of blockers that block input.
		/// </summary>
		private HashSet<InputBlock> m_blockers = new HashSet<InputBlock>();

		/// <summary>
		/// Gets a value indicating whether input is blocked.
		/// </summary>
		public bool IsBlocked {
			get {
				// Input is blocked while any block is still alive.
				return this.m_blockers.Any();
			}
		}

		#region Singleton

		protected override void OnAfterInitialize()
		{
			base.OnAfterInitialize();

			// The panel state is synced at startup so a panel left active in the scene is hidden
			// when nothing blocks.
			this.RefreshBlockingPanel();
		}

		#endregion

		/// <summary>
		/// Creates an input block.
		/// </summary>
		public InputBlock CreateBlock(UnityEngine.Object owner)
		{
			// The owner's name only labels the block; the owner reference is not kept.
			return this.CreateBlock(owner.name);
		}

		/// <summary>
		/// Creates an input block.
		/// </summary>
		public InputBlock CreateBlock(string name)
		{
			return new InputBlock(this, name);
		}

		internal void RegisterBlock(InputBlock block)
		{
			// A set makes registering the same block twice harmless.
			this.m_blockers.Add(block);
			this.RefreshBlockingPanel();
		}

		internal void UnregisterBlock(InputBlock block)
		{
			this.m_blockers.Remove(block);
			this.RefreshBlockingPanel();
		}

		/// <summary>
		/// Updates state of blocking panel.
		/// </summary>
		private void RefreshBlockingPanel()
		{
			// The panel must be assigned; this runs on every register and unregister.
			this.m_blockingPanel.SetActive(this.IsBlocked);
		}

		/// <summary>
		/// Lock is a class that holds instance of input blocker rquirement.
		/// Locks are automatically blocking and unblocking input based on their lifetime.
		/// </summary>
		public sealed class InputBlock : System.IDisposable
		{
			/// <summary>
			/// Name of blocker.
			/// </summary>
			public readonly string Name;

			/// <summary>
			/// Owner of block.
			/// </summary>
			private InputBlocker m_owner;

			internal InputBlock(InputBlocker owner, string name)
			{
				this.Name = name;
				this.m_owner = owner;
				this.m_owner.RegisterBlock(this);
			}

			#region IDisposable implementation

			public void Dispose()
			{
				// Clearing the owner makes Dispose callable more than once without side effects.
				if (null == this.m_owner) {
					return;
				}

				this.m_owner.UnregisterBlock(this);
				this.m_owner = null;
			}

			#endregion // IDisposable implementation
		}
	}
}
