/*
 * Registers art-debug cheats with the SRDebug panel. Awake initializes SRDebug and turns on the
 * serialized cloud objects. Start then adds a nested options container whose two pinned actions
 * toggle the HUD and a set of named cloud objects.
 */
using System.ComponentModel;
using AM;
using AM.Utils;
using UnityEngine;
using Utils;

public class ArtSceneCheats : MonoBehaviour
{
    private class ArtChests : CheatOptionsElement
    {
        /// <summary>
        /// Called from Start only after the container has been added to SRDebug.
        /// </summary>
        internal override void OnInitialize()
        {
            SRDebug.Instance.PinOption("HUD");
            SRDebug.Instance.PinOption("Clouds");
        }

        [Category("Cheats - Art")]
        public void HUD()
        {
            // Before the canvas manager is initialized, the toggle does nothing.
            if (!CanvasScreenManager.Initialized)
            {
                return;
            }
            var hudContainer = CanvasScreenManager.Instance.HUD.gameObject;
            Helpers.SetActive(hudContainer, !hudContainer.activeSelf);
        }

        [Category("Cheats - Art")]
        public void Clouds()
        {
            foreach (var objName in m_clouds)
            {
                // Objects are looked up by name on every call, and names that are not found are
                // skipped.
                var obj = NamedObjectsManager.Instance.Find(objName);
                if (obj != null)
                {
                    Helpers.SetActive(obj, !obj.activeSelf);
                }
            }
        }
        /// <summary>
        /// These names, not the outer serialized field, decide what Clouds toggles.
        /// </summary>
        readonly string[] m_clouds = { "CloudsForeground", "CloudsBackground" };

    }

    [SerializeField]
    private NamedObject[] m_clouds;

    private void Awake()
    {
        SRDebug.Init();
        InitNamedObjects();
    }

    private void Start()
    {
        var cheatElement = new ArtChests();
        SRDebug.Instance.AddOptionContainer(cheatElement);
        cheatElement.OnInitialize();
    }

    private void InitNamedObjects()
    {
        // Forces each serialized cloud object active when the scene wakes.
        foreach(var obj in m_clouds)
        {
            obj.SetActiveGameObject(true);
        }
    }
}
