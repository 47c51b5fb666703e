/*
 * Shows a MetaNPC on the map by loading its NPC prefab through a coroutine and instantiating a
 * controller plus a comment cloud under this transform. Acquire releases first, then starts the
 * load only for an unlocked NPC with a prefab. Release stops a pending load, destroys the
 * controller and frees the loader. OnChanged keeps the loaded controller in line with the NPC's
 * Locked flag, and scenario steps drive what the comment cloud shows.
 */
using System.Collections;
using AM.MetaSystem;
using LazyUtils;
using UnityEngine;

namespace MetaModel
{
	/// <summary>
	/// The view class for <see cref="MetaNPC"/>.
	/// </summary>
	public class MetaNPCMapView : MetaView<MetaNPC>
	{
		[SerializeField]
		private NPCCommentCloud m_commentCloudPrefab;

		/// <summary>
		/// Non-null while a load is running; OnChanged checks it so a second load is not started
		/// alongside.
		/// </summary>
		private Coroutine m_loadCoroutine;
		private AutoLazyPrefabLoader m_npcLoader;

		private NpcOnMapController m_npcController;
		private MetaNPC m_npc;

		private NPCCommentCloud m_commentCloud;
		
		protected override void OnInitialize()
		{
			m_npc = GetObject();
			if (m_npc != null)
			{
				m_npc.InitializeRuntime();
			}
		}

		protected override void OnObjectChanged()
		{
			base.OnObjectChanged();
			
			Acquire();
		}
		
		protected override void OnChanged()
		{
			base.OnChanged();
			
			m_npc = GetObject();

			if (m_npc == null)
			{
				return;
			}

			// Loads only when the NPC is unlocked, nothing is loaded yet and no load is running; a
			// newly locked NPC has its controller dropped instead.
			if (!m_npc.Locked && m_npcController == null && m_loadCoroutine == null)
			{
				Acquire();
			}
			else if (m_npc.Locked && m_npcController != null)
			{
				Release();
			}

			if (m_npcController != null)
			{
				m_npcController.RefreshSkin();
			}
		}

		protected override void OnObjectReset()
		{
			base.OnObjectReset();
			
			Release();
		}
		
		private void Acquire()
		{
			Release();
			
			m_npc = GetObject();
			if (m_npc == null || m_npc.Locked || m_npc.NPCPrefab == null)
			{
				return;
			}

			m_loadCoroutine = StartCoroutine(LoadCoroutine());
		}
		
		private void InitPrefab(MetaNPC npc)
		{
			// Falls back to this view's position with both face orientations when the NPC has no
			// StartPoi.
			NPCPoiData startPoi = new NPCPoiData(transform.position, PossibleFaceOrientationType.Both);

			if (npc.StartPoi != null)
			{
				startPoi = npc.StartPoi;
			}
			
			m_npcController = m_npcLoader.Asset.GetComponent<NpcOnMapController>().Instantiate(transform, startPoi);
			m_commentCloud = Instantiate(m_commentCloudPrefab, m_npcController.CommentCloudHook.transform);
			
			m_npcController.Initialize(npc, this);
		}
		
		public void HideComment()
		{
			m_commentCloud.HideComment(false);
		}

		public void HandleScenarioStepStart(NPCScenarioStep step)
		{
			if (!step.Comment.empty)
			{
				// Shows the comment only if the cloud is not already showing this same comment, so
				// a repeated step start does not restart it.
				if (m_commentCloud.State != NPCCommentCloud.CommentCloudState.Shown ||
				    m_commentCloud.CurrentComment != step.Comment)
				{
					// -1 is passed when the current step does not use a custom font size.
					float customSize = -1;
					if (m_npc.CurrentScenarioStep.UseCustomFontSize)
					{
						customSize = m_npc.CurrentScenarioStep.CustomFontSize;
					}

					m_commentCloud.ShowComment(m_npc.CurrentScenarioStep.Comment.text, customSize);
				}
			}
			else
			{
				m_commentCloud.HideComment(false);
			}
		}

		public float GetCurrentCommentLength()
		{
			return m_commentCloud.textDisplayProperties.GetDurationForText(m_npc.CurrentScenarioStep.Comment.text);
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(transform.position, 10f);
		}

		private void OnDrawGizmosSelected()
		{
			Gizmos.color = Color.red;
			Gizmos.DrawSphere(transform.position, 10f);
		}

		private void Release()
		{
			if (m_loadCoroutine != null)
			{
				StopCoroutine(m_loadCoroutine);
				m_loadCoroutine = null;
			}
			
			if (m_npcController != null)
			{
				Destroy(m_npcController.gameObject);
				m_npcController = null;
			}
			
			m_npcLoader?.Release();
			m_npcLoader = null;
		}
		
		private IEnumerator LoadCoroutine()
		{
			if (m_npcLoader != null)
			{
				throw new System.InvalidOperationException("MetaNPCMapView - npc loader is not released");
			}

			if (!m_npc.Locked && m_npc.NPCPrefab != null)
			{
				// Stores the loader so Release can free it, and hands it to Unity as the yield
				// value before instantiating from its asset.
				yield return m_npcLoader = new AutoLazyPrefabLoader(m_npc.NPCPrefab);
				InitPrefab(m_npc);
			}
			
			m_npcController?.RefreshSkin();
			m_loadCoroutine = null;
		}
		
		private void OnDestroy()
		{
			Release();
		}
	}
}
