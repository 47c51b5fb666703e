/*
 * Declares the context that carries a producer into the producer window. On Start, the window
 * binds every descendant producer view and active-group view to that producer. It then closes
 * itself when the ProducersController reports that this producer's production has finished.
 */
using System;
using AM;
using AM.MetaSystem;
using LinqToGameObject;
using MetaModel;
using UniRx;
using Unity.Linq;
using Sirenix.Utilities;
using UnityEngine;

public class ProducerWindowContext {
    public MetaProducer Producer { get; set; }

    public ProducerWindowContext(MetaProducer producer) {
        Producer = producer;
    }
}

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Map/MetaWindow_Producer.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Map/MetaWindow_Producer.unity")]
public class MetaWindow_Producer : LandaBexWindow {
  protected override void Start() {
    base.Start();
    var ctx = context as ProducerWindowContext;
    // Without a producer context or an initialized controller, nothing is bound and the window
    // never closes by itself.
    if (ctx == null || ctx.Producer == null || !Singleton<ProducersController>.Initialized)
      return;

    gameObject.Descendants()
      .OfComponent<MetaProducerView>()
      .ForEach(t => t.SetObject(ctx.Producer));

    gameObject.Descendants()
      .OfComponent<MetaProducerActiveGroupView>()
      .ForEach(t => t.SetObject(ctx.Producer));
    
    Singleton<ProducersController>.Instance.OnProductionFinished
        .Where(prod => prod == ctx.Producer)
        .Subscribe(_ => CloseWindow())
        .AddTo(this);
  }
}
