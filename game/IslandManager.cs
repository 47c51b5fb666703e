/*
 * Shows island bundles according to quest progress. Each LazyContent groups LazyIsland components
 * and, on Init and whenever any quest's state changes, shows the real islands once its unlock
 * quests are finished, or placeholders otherwise. While a bundle is locked, its islands download
 * in the background if no download quest is set or that quest is finished. Buttons toggle a bundle
 * between content and placeholder, and scene loading counts the manager as loading while any
 * island is loading.
 */
using Spine.Unity;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class IslandManager : MonoBehaviour, AM.SceneSystem.ISceneLoadingElement
{
    [Serializable]
    private class LazyContent
    {
        [SerializeField]
        private LazyIsland[] m_islands;

        [SerializeField]
        private LazyMetaObject m_downloadQuest;

        [SerializeField]
        private LazyMetaObject[] m_unlockQuests;

        private bool m_listenerRegistered;

        /// <summary>
        /// Visibility is read from the first island only, so m_islands must not be empty.
        /// </summary>
        public bool Visible => m_islands[0].Visible; 

        public bool Loading => m_islands.Any(i => i.Loading);

        private bool QuestsUnlocked => m_unlockQuests.AllOrEmpty(q => (q.MetaObject as MetaModel.MetaQuest).IsFinished);

        public void Init()
        {
            // Evaluated once right away; the listener is only added while the bundle is still
            // locked.
            OnQuestChanged();

            if (!QuestsUnlocked)
                RegisterListener();
        }

        public void OnDestroy()
        {
            UnregisterListener();
        }

        private void OnQuestChanged()
        {
            if (QuestsUnlocked)
                ShowContent();
            else
            {
                ShowPlaceholder();

                if (m_downloadQuest == null 
                    || (m_downloadQuest.MetaObject as MetaModel.MetaQuest).IsFinished)
                {
                    DownloadContentInBackground();
                }
            }
        }

        private void DownloadContentInBackground()
        {
            foreach (var island in m_islands)
                island.DownloadInBackground();
        }

        public void ShowContent()
        {
            foreach (var island in m_islands)
                island.ShowIsland();
        }

        public void ShowPlaceholder()
        {
            foreach (var island in m_islands)
                island.ShowPlaceholder();
        }

        private void RegisterListener()
        {
            if (!m_listenerRegistered)
            {
                // Listens to QuestState on every MetaQuest, so any quest change re-runs
                // OnQuestChanged. The flag prevents a second registration.
                AM.MetaSystem.MetaDispatcher.AddTypePropertyListener(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, OnQuestChanged);
                m_listenerRegistered = true;
            }
        }

        private void UnregisterListener()
        {
            if (m_listenerRegistered)
            {
                AM.MetaSystem.MetaDispatcher.RemTypePropertyListener(typeof(MetaModel.MetaQuest), MetaProperties.QuestState, OnQuestChanged);
                m_listenerRegistered = false;
            }
        }
    }

    [SerializeField]
    private LazyContent[] m_islandBundles;

    [SerializeField]
    private Button[] m_islandButtons;

	private void Start ()
    {
        foreach (var lazy in m_islandBundles)
            lazy.Init();

        for (int i = 0; i < m_islandButtons.Length; ++i)
        {
            // Copying to a local gives each lambda its own index; capturing i would give every
            // button the final loop value.
            var temp = i;
            
            Helpers.AddListenerOnClick(m_islandButtons[i], () => OnButtonIslandClick(temp));
        }
	}

    private void OnDestroy()
    {
        foreach (var lazy in m_islandBundles)
            lazy.OnDestroy();
    }

    /// <summary>
    /// Button i toggles bundle i whatever the quest state is, so there must be no more buttons than
    /// bundles.
    /// </summary>
    private void OnButtonIslandClick(int buttonIndex)
    {
        if (!m_islandBundles[buttonIndex].Visible)
            m_islandBundles[buttonIndex].ShowContent();

        else
            m_islandBundles[buttonIndex].ShowPlaceholder();
    }

    bool AM.SceneSystem.ISceneLoadingElement.IsLoading()
    {
        return m_islandBundles.Any(i => i.Loading);
    }
}
