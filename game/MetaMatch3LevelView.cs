/*
 * Fills a match-3 level preview from its level object each time that object changes. The level's
 * path goes to a separate path view, and the tasks container is rebuilt from the level's task
 * links. The tasks container is optional, and links without a resolved object are left out.
 */
using System.Linq;
using AM.MetaSystem;
using UnityEngine;
using Utils;

/// <summary>
/// Meta level view, allows you to preview level from editor
/// </summary>
public class MetaMatch3LevelView : MetaView<MetaMatch3Level>
{
    [SerializeField] private MetaLevelPathView m_levelPathView;

    [SerializeField] private MetaContainer m_levelTasksContainer;
    
    #region Properties
    /// <summary>
    /// Get meta level path view
    /// </summary>
    public MetaLevelPathView LevelPathView => m_levelPathView;

    #endregion
    
    //------------------------------------------------------------------------//
    // OVERRIDE METHODS                                                       //
    //------------------------------------------------------------------------//
    protected override void OnObjectChanged()
    {
        base.OnObjectChanged();
        MetaMatch3Level metaObject = GetObject();
        // The path is set before the optional container check, so the path view updates even when
        // no tasks container is assigned.
        Helpers.SetMetaViewObject(m_levelPathView, metaObject.m_path);
        if (m_levelTasksContainer != null)
        {
            // Cleared first so that repeated object changes do not pile up entries from earlier
            // levels.
            m_levelTasksContainer.Clear();
            foreach (MetaLink metaLink in metaObject.Tasks)
            {
                if (metaLink.MetaObject != null)
                {
                    m_levelTasksContainer.Add(metaLink);
                }
            }
        }
    }
}
