/*
 * Pairs a decoration with variants with a flag for whether selection was opened from the metamap;
 * the flag defaults to false.
 */
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using UniRx;
using UniRx.Async;
using Unity.Linq;
using UnityEngine;

public class DecorationSelectionContext
{
	public MetaDecorationWithVariants Decoration { get; set; }
	public bool OpenedFromMetamap { get; set; }
	
	public DecorationSelectionContext(MetaDecorationWithVariants decoration, bool openedFromMetamap = false)
	{
		Decoration = decoration;
		OpenedFromMetamap = openedFromMetamap;
	}
}
