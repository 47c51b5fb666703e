/*
 * Queueable cut scene entry holding a configurable priority (default 100) and a public state that
 * starts as Undefined.
 */
using AM;
using AM.MetaSystem;
using AM.SaveSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;

[WorkbookLoad("QueueableCutScene")]
[WorkbookAssetPath("QueueableCutScene")]
public class MetaQueueableCutScene : MetaObject
{
	[ShowInInspector] public CutSceneState State { get; set; } = CutSceneState.Undefined;
	public int Priority => m_priority;
	[SerializeField] private int m_priority = 100;

	public enum CutSceneState
	{
		Undefined,
		Queued,
		Triggered,
		Finished,
	}
}
