/*
 * Instantiates each non-null prefab as an inactive child during Awake, then keeps at most one
 * random child active while enabled. The pick draws from all children, including any that were
 * already there. m_currentActivatedChild records the pick so that the OnEnable after Awake does
 * not activate a second child. OnDisable clears it, so every re-enable draws again.
 */
using UnityEngine;

public class PrefabRandomizer : MonoBehaviour
{
    [SerializeField]
    private GameObject[] m_prefabs;

    private GameObject m_currentActivatedChild;

    private void Awake()
    {
        if (m_prefabs != null)
        {
            foreach (GameObject p in m_prefabs)
            {
                if (p == null)
                {
                    continue;
                }

                GameObject instance = Instantiate(p, transform);

                instance.SetActive(false);
            }
        }

        if (enabled)
        {
            ActivateRandomChild();
        }
    }

    private void OnEnable()
    {
        ActivateRandomChild();
    }

    private void ActivateRandomChild()
    {
        int childCount = transform.childCount;

        if (m_currentActivatedChild != null || childCount == 0)
        {
            return;
        }

        // The int Random.Range excludes its maximum, so with 3 children the index is 0, 1 or 2.
        Transform child = transform.GetChild(Random.Range(0, childCount));

        if (child == null)
        {
            return;
        }

        m_currentActivatedChild = child.gameObject;
        m_currentActivatedChild.SetActive(true);
    }

    private void OnDisable()
    {
        if (m_currentActivatedChild == null)
        {
            return;
        }

        m_currentActivatedChild.SetActive(false);
        m_currentActivatedChild = null;
    }
}
