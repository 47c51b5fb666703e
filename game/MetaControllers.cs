/*
 * Holds one controller per meta resource type, built after the meta data and time services are
 * ready. Each resource found is matched against its model class to choose the controller class.
 * Lookups go through the dictionary by resource type, and the named properties are shortcuts for
 * common resources. A restart other than Immediately empties the registry.
 */
using AM;
using AM.MetaSystem;
using System.Linq;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MetaModel;
using UnityEngine.Serialization;

public class MetaControllers : AM.Singleton<MetaControllers>
{
    private readonly Dictionary<MetaResourceType, ResourceController> m_instances =
        new Dictionary<MetaResourceType, ResourceController>();

    /// <summary>
    /// These shortcuts use the typed lookup, so an unregistered type throws and a wrong controller
    /// class logs an error and yields null.
    /// </summary>
    public ResourceController Coins => Get<ResourceController>(MetaResourceType.Coins);

    public ResourceController PowerGold => Get<ResourceController>(MetaResourceType.PowerGold);

    public ResourceController Flames => Get<ResourceController>(MetaResourceType.Flames);

    public ResourceController DChLives => Get<ResourceController>(MetaResourceType.DChLives);

    public ResourceController DChPoints => Get<ResourceController>(MetaResourceType.DChPoints);

    public RenewableResourceController Lives => Get<RenewableResourceController>(MetaResourceType.Lives);

    public ResourceController Tickets => Get<ResourceController>(MetaResourceType.Tickets);

    #region MetaComponent implementation

    protected override IEnumerator OnInitialize()
    {
	    while (!Meta.Instantiated)
            yield return null;

	    yield return Meta.WaitUntilInitialized();
	    yield return MetaTimeManager.WaitUntilInitialized();

	    yield return base.OnInitialize();

        // The switch takes the first matching case, so specific model classes must stay above the
        // default case.
        foreach (var resource in Meta.Instance.FindObjects<MetaResource>())
        {
            switch (resource)
            {
	            case MetaTool _:
		            Register<ToolsController>(resource);
		            break;
	            case MetaBooster _:
		            Register<BoostersController>(resource);
		            break;
	            case MetaRenewableResource _:
		            Register<RenewableResourceController>(resource);
		            break;
	            default:
		            Register<ResourceController>(resource);
		            break;
            }
        }
    }

    /// <summary>
    /// A second resource with an already registered type is rejected with an error, and the first
    /// controller is kept.
    /// </summary>
    private void Register<T>(MetaResource resource) where T : ResourceController, new()
    {
	    if (m_instances.ContainsKey(resource.Type))
	    {
		    Debug.LogError($"Controller for {resource.Type} already exist.");
		    return;
	    }

	    var controller = new T();
	    
	    controller.Initialize(resource);

	    m_instances.Add(controller.Type, controller);
    }

    public IEnumerable<T> Get<T>() where T : ResourceController
    {
	    return m_instances.Where(pair => pair.Value is T).Select(pair => pair.Value as T);
    }

    /// <summary>
    /// Uses the dictionary indexer, so an unregistered type throws KeyNotFoundException instead of
    /// returning null.
    /// </summary>
    public ResourceController Get(MetaResourceType resourceType)
    {
	    return m_instances[resourceType];
    }

    public T Get<T>(MetaResourceType resourceType) where T : ResourceController
    {
	    var result = m_instances[resourceType] as T;

	    if (result == null)
		    Debug.LogError($"{resourceType} Invalid Cast Operation");

	    return result;
    }

    /// <summary>
    /// Immediately keeps the current controllers. Any other mode clears them.
    /// </summary>
    protected override IEnumerator OnRestart(RestartMode mode)
    {
	    if (mode == RestartMode.Immediately)
		    yield break;
	    
	    m_instances?.Clear();
    }

    #endregion MetaComponent implementation
}
