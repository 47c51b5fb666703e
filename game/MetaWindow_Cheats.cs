/*
 * Builds a debug cheat window with two dropdowns: one that finishes a chosen quest, and one that
 * opens a chosen window. Awake starts a coroutine that waits for MetaManager before it fills the
 * quest list and wires the unlock button. It then waits for WindowManager before it fills the
 * window list. Each frame, Update turns typed input into a filter string, from the touch keyboard
 * or from Input.inputString. PopulateQuests applies that filter to allQuests and puts the result
 * in the dropdown. Unlocking a quest closes all windows, switches to an empty scene, marks the
 * quest finished, finishes any completed quest groups, then switches back to the meta scene.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UniRx;
using Utils;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Debug/MetaWindow_Cheats.prefab"), StaticPrefabScene("Assets/_Scenes/MetaWindows/Debug/MetaWindow_Cheats.unity")]
public class MetaWindow_Cheats : LandaBexWindow 
{
	[SerializeField] private Dropdown m_windowDoropdown = null;
	[SerializeField] private Button m_windowOpenButton = null;

	public RectTransform cheatsRoot;

	public RectTransform cheatRowPrefab;
	public Button cheatRowButtonPrefab;

    /// <summary>
    /// Largest child count a cheat row may have before AddCheat starts a new row.
    /// </summary>
    public int cheatsPerRow = 4;

	public Dropdown m_questDropdown = null;
	public Button m_questUnlockButton = null;

    /// <summary>
    /// Removed from quest MetaIDs to make the dropdown labels, and added back in UnlockQuest to
    /// find the quest again.
    /// </summary>
    const string m_questIdPrefix = "Quest_";

    /// <summary>
    /// Holds every quest label in PredecessorsCount order; filteredQuests is the part of it that
    /// matches m_Filter and is what the dropdown shows.
    /// </summary>
    private List<Dropdown.OptionData> allQuests;
    private List<Dropdown.OptionData> filteredQuests;
    private TouchScreenKeyboard keyboard;
    /// <summary>
    /// Set once a filter is confirmed; Update then waits until dropdownEnabled is false and calls
    /// Show on the dropdown.
    /// </summary>
    private bool m_Refresh;
	private string m_Filter = string.Empty;
    /// <summary>
    /// Same order as the window dropdown's options, so the selected option index can index this
    /// list directly.
    /// </summary>
    private List<Type> m_windows;

    protected void Awake()
    {
        StartCoroutine(PrepareMetaAndBuildCheats());
    }

    private IEnumerator PrepareMetaAndBuildCheats()
    {
        // The quest list is read from MetaManager, so it cannot be built any earlier.
        yield return StartCoroutine(Singleton<MetaManager>.WaitUntilInitialized());

		BuildCheats();

        Helpers.AddListenerOnClick(m_questUnlockButton, UnlockQuest);

        // WindowContextCheat and the window dropdown are used only after WindowManager is ready.
        yield return Singleton<WindowManager>.WaitUntilInitialized();
        BuildWindows();
    }

    private void BuildCheats()
    {
        // If any of these three references is missing, the method returns before the quest
        // dropdown is filled.
        if (cheatsRoot == null || cheatRowPrefab == null || cheatRowButtonPrefab == null)
        {
            return;
        }

		if (m_questDropdown != null)
        {
            // Quests with fewer predecessors come first. Substring drops as many leading
            // characters as the prefix has (six), so "Quest_Forest01" is shown as "Forest01"; a
            // MetaID shorter than six characters makes Substring throw.
            var questsInDropDown = Singleton<MetaManager>.Instance.FindObjects<MetaQuest>().OrderBy(q => q.PredecessorsCount)
			                                                             .Select( q_1 => new Dropdown.OptionData( q_1.MetaID.Substring(m_questIdPrefix.Length)) )
			                                                             .ToList();
            allQuests = questsInDropDown;
            
            PopulateQuests();
        }
    }

    private void BuildWindows()
    {
        // Sorting by name keeps m_windows and the labels built from it at the same indices.
        m_windows = WindowContextCheat.ImplementedWindows.OrderBy(t => t.Name).ToList();

        List<string> windowNames = m_windows.Select(t => t.Name).ToList();

        for (int i = 0; i < windowNames.Count; i++)
        {
            // Only the label changes; the type stays at the same index in m_windows.
            windowNames[i] = windowNames[i].Replace("MetaWindow_", "");
        }

        m_windowDoropdown.AddOptions(windowNames);

        Helpers.AddListenerOnClick(m_windowOpenButton, OpenWindow);
    }

    private void AddCheat(string label, Action cheatAction)
    {
        if (cheatAction == null)
        {
            return;
        }

        if (currentRow == null)
        {
            currentRow = AddRow();
        }

        if (currentRow != null)
        {
            // The child count includes every child of the row, so with cheatsPerRow at 4 the fifth
            // button goes into a freshly instantiated row.
            if (currentRow.transform.childCount >= cheatsPerRow)
            {
                currentRow = AddRow();
            }

            var button = Instantiate(cheatRowButtonPrefab, currentRow.transform);
            // The lambda holds on to cheatAction, so each button runs the action it was created
            // with.
            button.onClick.AddListener(() => cheatAction());

            var tmp = button.GetComponentInChildren<TextMeshProUGUI>();

            if (tmp != null)
            {
                tmp.text = label;
            }
            else
            {
                var text = button.GetComponentInChildren<Text>();

                if (text != null)
                {
                    text.text = label;
                }
            }
        }
    }

    private RectTransform currentRow;

    private RectTransform AddRow()
    {
        if (cheatRowPrefab != null)
        {
            return Instantiate(cheatRowPrefab, cheatsRoot);
        }

        return null;
    }

    private void UnlockQuest()
    {
        if (m_questDropdown == null)
        {
            return;
        }

        // Rebuilds the full MetaID from the shown label, for example "Forest01" becomes
        // "Quest_Forest01".
        string questMetaID = m_questIdPrefix + m_questDropdown.options[m_questDropdown.value].text;

        MetaQuest quest = Singleton<MetaManager>.Instance.FindObjects<MetaQuest>().FirstOrDefault(q => q.MetaID == questMetaID);

        if (quest == null)
        {
            Debug.LogError("Cheats: Quest '" + questMetaID + "' not found");
            return;
        }        

        WindowManager.Instance.CloseAllWindows(true);

        // Runs the sequence on UniRx's MainThreadDispatcher rather than on this component, so it
        // does not depend on this window staying active after CloseAllWindows.
        MainThreadDispatcher.StartUpdateMicroCoroutine(DelayedQuestFinish(quest));
    }

    private IEnumerator DelayedQuestFinish(MetaQuest quest)
    {
        if (quest == null || !SceneLoader.Instantiated)
        {
            yield break;
        }

        // Each scene switch yields one frame and then polls IsLoading until the load ends, so the
        // quest is finished only with the empty scene in place.
        SceneLoader.EarlyInstance.SwitchToEmpty(SceneLoader.Priority.Forced, null);
        yield return null;
        while (SceneLoader.Instance.IsLoading)
        {
            yield return null;
        }

        // Exceptions are logged here, so the switch back to the meta scene still runs.
        try
        {
            quest.CheatFinishToThis();
            TryToClaimAllQuestGroups();
        }
        catch (Exception e)
        {
            Development.LogError("Error while trying to cheat finish quest " + quest.name);
            Debug.LogException(e);
        }

        yield return null;

        SceneLoader.EarlyInstance.SwitchToMeta(SceneLoader.Priority.Forced, null);
        yield return null;
        while (SceneLoader.Instance.IsLoading)
        {
            yield return null;
        }
    }

    private void TryToClaimAllQuestGroups()
    {
        try
        {
            if (!Singleton<MetaManager>.Initialized)
            {
                return;
            }

            // For some odd reason, despite _IEnumerable_ extension to array existing, it is throwing a _"AmbiguousMatchFound"_, so in order to avoid this, the error is being caught
            // and we're forcing a cast with _ToArray_.
            foreach (var group in Meta.Instance.FindObjects<MetaQuestGroup>().Where(g => g.State == MetaQuestGroup.QuestGroupState.AllQuestsFinished).ToArray())
            {
				group.Finish();
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void OpenWindow()
    {
        // Valid because BuildWindows added the options in the same order as m_windows.
        int index = m_windowDoropdown.value;
        WindowManager.Instance.CloseAllWindows(true);
        WindowManager.Instance.OpenWindow(m_windows[index], WindowContextCheat.GetContext(m_windows[index]));
    }

	public void Update()
    {
        // True whenever the dropdown's transform has a child count other than three.
        bool dropdownEnabled = m_questDropdown.transform.childCount != 3;

        // A touch keyboard is opened only when none is held, none is visible and the filter is
        // empty; ResetFilter clears the field so a new one can open later.
        if (dropdownEnabled && keyboard == null && TouchScreenKeyboard.isSupported && !TouchScreenKeyboard.visible && m_Filter == "")
        {
        	keyboard = TouchScreenKeyboard.Open("");
        }

		if (m_Refresh)
		{
			// Waits frame by frame until dropdownEnabled is false before showing the repopulated
			// list.
			if (dropdownEnabled)
            {
				return;
            }

			m_questDropdown.Show();
			m_Refresh = false;
		}
		else
		{
			if (dropdownEnabled)
			{
				bool valueChanged = false;

				if (keyboard != null)
				{
					// The filter mirrors the keyboard text, so edits made on the keyboard replace
					// m_Filter whole.
					if (m_Filter != keyboard.text)
					{
						m_Filter = keyboard.text;
						valueChanged = true;
					}
					
					// On Done the filtered options replace the list, m_Refresh is set so the list
					// is shown later, and the keyboard is deactivated.
					if (keyboard.status == TouchScreenKeyboard.Status.Done)
					{
						PopulateQuests();
						m_questDropdown.RefreshShownValue();
						m_Refresh = true;
						dropdownEnabled = false;
						keyboard.active = false;
					}
				}
				else
				{
		            string input = Input.inputString;

		            // Hardware typing: backspace trims one character, Return or Enter confirms the
		            // filter like the keyboard's Done, and any other character is appended.
		            for( int i = 0; i < input.Length; ++ i )
		            {
		                char c = input[i];
		                
		                // Backspace
		                if (c == '\b')
		                {
		                    if (m_Filter.Length != 0)
		                    {
		                        m_Filter = m_Filter.Substring(0, m_Filter.Length - 1);
		                    }
		                }

		                // Return
		                else if (c == '\n' || c == '\r')
		                {
							PopulateQuests();
							m_questDropdown.RefreshShownValue();
							m_Refresh = true;
							dropdownEnabled = false;
						}

		                else
		                {
		                    m_Filter += c;
		                }

		                // Set for every character, including Return and a backspace on an empty
		                // filter, so the caption is rewritten.
		                valueChanged = true;
		            }
				}

				if ( valueChanged )
				{
					// While typing, the caption shows the filter text instead of the selected
					// quest.
					m_questDropdown.captionText.text = m_Filter;
	        	}
			}
			else if (m_Filter.Length != 0 && m_Refresh == false)
			{
				ResetFilter();
			} 
		}
	}

	void ResetFilter()
	{
		// Keeps the selected label so the same quest stays selected after the list grows back to
		// all quests.
		string questName = m_questDropdown.options.Count > 0 ? GetSelectedQuest() : null;
		m_Filter = "";
		PopulateQuests();
		SetSelectedQuest(questName);
		m_questDropdown.RefreshShownValue();

        // Releasing the keyboard lets Update open a new one the next time the filter is empty.
        keyboard = null;
	}

	public void PopulateQuests(bool forceRefresh = false)
	{
		// Case-insensitive substring match; an empty filter keeps every quest. For example, the
		// filter "for" keeps "Forest01".
		filteredQuests = allQuests.Where( l => m_Filter.Length == 0 ? true : l.text.IndexOf(m_Filter, StringComparison.OrdinalIgnoreCase) != -1 ).ToList();
	    
		m_questDropdown.ClearOptions();
	    m_questDropdown.AddOptions(filteredQuests);
	}

	public string GetSelectedQuest()
	{
		return m_questDropdown.options[m_questDropdown.value].text;
	}

	public bool SetSelectedQuest(string name)
	{
		// Needs an exact label match; when none exists it returns false and the current value
		// stays as it is.
		int index = m_questDropdown.options.FindIndex(x => x.text == name);

		if (index >= 0)
		{
			m_questDropdown.value = index;
			return true;
		}

		return false;
	}
}
