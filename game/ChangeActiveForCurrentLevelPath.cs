/*
 * On Awake, activates the object with setActive when the current level's path type is in
 * pathTypes, and with the opposite value otherwise.
 */
using System.Linq;
using UnityEngine;

public class ChangeActiveForCurrentLevelPath : MonoBehaviour
{
    [SerializeField]
    private bool setActive = false;
    [SerializeField]
    private MetaLevelPathType[] pathTypes = default;

    private void Awake()
    {
        if (pathTypes.Any(x => x == MetaMatch3Level.CurrentLevel?.Path?.PathType))
            gameObject.SetActive(setActive);
        else
            gameObject.SetActive(!setActive);
    }
}
