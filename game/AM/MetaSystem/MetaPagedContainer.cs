/*
 * Splits a list of MetaLink entries into fixed-size pages and shows one page at a time through the
 * MetaContainer on the same GameObject. Every Assign, Add, Remove and Clear call edits m_contents,
 * resets to page 0 and then calls UpdateContainer. UpdateContainer cuts the current page out of
 * the list and hands it to the container. Optional buttons hooked up in Awake step back and forth
 * between pages, and wrap around when looping is allowed. Awake must run before any of these
 * calls, because it is where the container reference is fetched.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AM.MetaSystem
{
    /// <summary>
    /// The container is fetched with GetComponent in Awake, so this attribute makes sure one exists
    /// on the same object.
    /// </summary>
    [RequireComponent(typeof(MetaContainer))]
    public class MetaPagedContainer : MonoBehaviour
    {
        /// <summary>
        /// Number of links per page; PagesCount divides by it and UpdateContainer multiplies the
        /// page index by it.
        /// </summary>
        [SerializeField]
        private int m_pageSize = 1;
        [SerializeField]
        private Button m_prevPageButton;
        [SerializeField]
        private Button m_nextPageButton;
        /// <summary>
        /// When set, PrevPage on the first page jumps to the last page and NextPage on the last
        /// page jumps to the first.
        /// </summary>
        [SerializeField]
        private bool m_allowLoop;

        /// <summary>
        /// Full list of links across all pages; only the slice for m_currentPageIdx is ever passed
        /// to the container.
        /// </summary>
        private List<MetaLink> m_contents = new List<MetaLink>();
        private MetaContainer m_container;
        private int m_currentPageIdx;

        public int PageSize
        {
            get
            {
                return m_pageSize;
            }
        }
        /// <summary>
        /// Ceiling division: with 7 links and page size 3, (7 + 3 - 1) / 3 = 3 pages; with no links
        /// it is 0.
        /// </summary>
        public int PagesCount
        {
            get
            {
                return (m_contents.Count + m_pageSize - 1) / m_pageSize;
            }
        }
        public int CurrentPageIdx
        {
            get
            {
                return m_currentPageIdx;
            }
        }
        /// <summary>
        /// Returns the live list, so edits made through it are not shown until the next call that
        /// runs UpdateContainer.
        /// </summary>
        public IList<MetaLink> Contents
        {
            get
            {
                return m_contents;
            }
        }

        /// <summary>
        /// Replaces everything with one new link wrapping metaObject; initialChange is only
        /// forwarded to MetaContainer.Assign.
        /// </summary>
        public void Assign(MetaObject metaObject, bool initialChange = false)
        {
            m_contents.Clear();
            m_contents.Add(new MetaLink(metaObject));

            m_currentPageIdx = 0;
            UpdateContainer(initialChange);
        }
        public void Assign<T>(IList<T> metaObjects, bool initialChange = false) where T : MetaObject
        {
            m_contents.Clear();
            foreach (var metaObject in metaObjects)
            {
                m_contents.Add(new MetaLink(metaObject));
            }

            m_currentPageIdx = 0;
            UpdateContainer(initialChange);
        }
        public void Assign(MetaLink metaLink, bool initialChange = false)
        {
            m_contents.Clear();
            m_contents.Add(metaLink);

            m_currentPageIdx = 0;
            UpdateContainer(initialChange);
        }
        /// <summary>
        /// Copies the links into the internal list, so later changes to the caller's list don't
        /// change the pages.
        /// </summary>
        public void Assign(IList<MetaLink> metaLinks, bool initialChange = false)
        {
            m_contents.Clear();
            foreach (var metaLink in metaLinks)
            {
                m_contents.Add(metaLink);
            }

            m_currentPageIdx = 0;
            UpdateContainer(initialChange);
        }

        /// <summary>
        /// The Add overloads append to the end but still jump back to page 0 before refreshing.
        /// </summary>
        public void Add(MetaObject metaObject)
        {
            m_contents.Add(new MetaLink(metaObject));

            m_currentPageIdx = 0;
            UpdateContainer();
        }
        public void Add<T>(IList<T> metaObjects) where T : MetaObject
        {
            foreach (var metaObject in metaObjects)
            {
                m_contents.Add(new MetaLink(metaObject));
            }

            m_currentPageIdx = 0;
            UpdateContainer();
        }
        public void Add(MetaLink metaLink)
        {
            m_contents.Add(metaLink);

            m_currentPageIdx = 0;
            UpdateContainer();
        }
        public void Add(IList<MetaLink> metaLinks, bool initialChange = false)
        {
            foreach (var metaLink in metaLinks)
            {
                m_contents.Add(metaLink);
            }

            m_currentPageIdx = 0;
            UpdateContainer(initialChange);
        }



        /// <summary>
        /// Removes only the first link whose MetaObject matches under ==; if none matches, nothing
        /// changes and no refresh happens.
        /// </summary>
        public void Remove(MetaObject metaObject)
        {
            int contentIdx = m_contents.FindIndex((MetaLink view) => { return view.MetaObject == metaObject; });
            if (contentIdx < 0) return;

            m_contents.RemoveAt(contentIdx);

            m_currentPageIdx = 0;
            UpdateContainer();
        }
        /// <summary>
        /// Each item goes through Remove, which refreshes the container for every item it finds;
        /// the final refresh runs once more even if nothing was removed.
        /// </summary>
        public void Remove<T>(IList<T> metaObjects) where T : MetaObject
        {
            for (int i = 0; i < metaObjects.Count; i++)
            {
                Remove(metaObjects[i]);
            }

            m_currentPageIdx = 0;
            UpdateContainer();
        }
        public void Clear()
        {
            m_contents.Clear();

            m_currentPageIdx = 0;
            UpdateContainer();
        }

        /// <summary>
        /// With looping on and 3 pages, from page 0 the index -1 becomes 2. Without looping, or
        /// with no pages at all, the index stays out of range and the call does nothing.
        /// </summary>
        public void PrevPage()
        {
            int pageIdx = m_currentPageIdx - 1;
            if (pageIdx < 0 && m_allowLoop)
            {
                pageIdx = PagesCount - 1;
            }
            
            if (pageIdx < 0 || pageIdx >= PagesCount) return;
            SetPage(pageIdx);
        }
        /// <summary>
        /// From the last page the index goes past PagesCount - 1 and wraps to 0 if looping is
        /// allowed; otherwise the range check ends the call.
        /// </summary>
        public void NextPage()
        {
            int pageIdx = m_currentPageIdx + 1;
            if (pageIdx > (PagesCount - 1) && m_allowLoop)
            {
                pageIdx = 0;
            }

            if (pageIdx < 0 || pageIdx >= PagesCount) return;
            SetPage(pageIdx);
        }
        /// <summary>
        /// Out-of-range indexes are ignored, and the current page stays as it is.
        /// </summary>
        public void SetPage(int pageIdx)
        {
            if (pageIdx < 0 || pageIdx >= PagesCount) return;

            m_currentPageIdx = pageIdx;
            UpdateContainer();
        }

        /// <summary>
        /// Caches the required container and registers the page buttons when they are assigned; it
        /// is virtual so subclasses can extend it.
        /// </summary>
        protected virtual void Awake()
        {
            m_container = GetComponent<MetaContainer>();

            if (m_prevPageButton) m_prevPageButton.onClick.AddListener(PrevPage);
            if (m_nextPageButton) m_nextPageButton.onClick.AddListener(NextPage);
        }

        /// <summary>
        /// Cuts out the current page. With page size 3, 7 links and page 2, elemIdx is 6 and only 7
        /// - 6 = 1 link remains, so GetRange(6, 1) is passed. With an empty list the range is
        /// empty, so the container is still given an empty page.
        /// </summary>
        private void UpdateContainer(bool initialChange = false)
        {
            int elemIdx = PageSize * m_currentPageIdx;
            int pageSize = m_contents.Count - elemIdx < PageSize ? m_contents.Count - elemIdx : PageSize;
            m_container.Assign(m_contents.GetRange(elemIdx, pageSize), initialChange);
        }
    }
}
