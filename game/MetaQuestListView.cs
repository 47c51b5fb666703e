/*
 * A list row for one quest shows its description, icon and a start button, and paying the start
 * cost in flames plays fly animations before the quest starts after a delay. When the quest turns
 * done, a coroutine fills a tick, slides the row out, finishes the quest and may refresh the quest
 * window. The static NewViewCreated event chains rows: a slid-out row subscribes, and the next row
 * to run Start is scaled in at the old row's sibling index and inherits the subscription while the
 * old row deactivates.
 */
using System;
using System.Collections;
using System.Linq;
using AM.AudioSystem;
using AM.LazySystem;
using AM.MetaSystem;
using AM.SaveSystem;
using AM.WindowSystem;
using DG.Tweening;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

public class MetaQuestListView : MetaView<MetaQuest>
{
#region Inspector

	[Space(10f)]
	[SerializeField]
	private TextMeshProUGUI m_descriptionLabel;
	[SerializeField]
	private Button m_startQuestButton;
	[SerializeField]
	private LazyImage m_iconImage;
	[SerializeField]
	private Image m_tickImage;
	[SerializeField]
	private ParticleSystem m_tickFX;
	[SerializeField]
	private AudioSample m_appearSound;
	[SerializeField]
	private AudioSample m_disappearSound;
	[SerializeField]
	private AudioSample m_doneSound;

	[SerializeField]
	private RectTransform m_flameAnimTarget;
	[SerializeField]
	private AudioSample m_flameSound;
	/// <summary>
	/// Refilled on each affordable start click with every object tagged FlameAnim, ordered by name.
	/// </summary>
	private GameObject[] m_flameAnims = null;

	[SerializeField]
	private float m_appearOnListTime = 0.75f;
	[SerializeField]
	private float m_disappearFromListTime = 0.5f;

    [SerializeField]
    private float m_waitTillStart = 1f;
    [SerializeField]
    private float m_waitTillFinish = 1f;

	/// <summary>
	/// Set only at the end of DisappearFromList, so OnNewViewCreated hides just rows that have
	/// already slid out.
	/// </summary>
	private bool m_readyToDisappear = false;
	/// <summary>
	/// Keeps OnChanged from starting the disappear coroutine twice; OnEnable resets it.
	/// </summary>
	private bool m_disappearStarted = false;

	[SerializeField]
	private Transform m_movingParent;
	[SerializeField]
	private RectTransform m_movingMask;
	[SerializeField]
	private RectTransform m_movingMaskHide;
	private Sequence m_tickFXAnim;
    private RectTransform m_tickFXRectTransform;

	#endregion

	#region Events

	public static event Action<MetaQuestListView> NewViewCreated;
	public static event Action<Transform, MetaQuestGroup> TaskWentOut;

	public static void ClearNewViewCreated() => NewViewCreated = null;

	#endregion

	public RectTransform MovingMask => m_movingMask;
	public RectTransform MaskHide => m_movingMaskHide;

	private RectTransform tickFXRectTransform
	{
		get
		{
			if (m_tickFXRectTransform == null)
			{
				m_tickFXRectTransform = m_tickFX.GetComponent<RectTransform>();
			}
			return m_tickFXRectTransform;
		}
	}

    /// <summary>
    /// While true, OnChanged returns early, so description, disappearing and button visibility stop
    /// updating.
    /// </summary>
    private bool m_freezeView = false;
    public bool FreezeView {
        get {
            return m_freezeView;
        }
        set {
            m_freezeView = value;
        }
    }

	private void Start() => NewViewCreated?.Invoke(this);

	protected override void OnInitialize()
	{
		if (m_startQuestButton != null)
			m_startQuestButton.onClick.AddListener(OnStartClick);
		m_tickImage.fillAmount = 0;
	}

	private void OnEnable()
	{
		m_disappearStarted = false;
		if (GetObject() != null && m_descriptionLabel != null)
		{
			GetObject().Description.key = GetObject().Description.key;
			m_descriptionLabel.SetText(GetObject().Description);
		}
	}

	protected override void OnObjectChanged()
	{
		var quest = GetObject();
		if (quest == null) 
			return;
		if (m_iconImage == null || quest.Icon == null)
			return;

        m_iconImage.sprite = quest.Icon;
	}

	protected override void OnChanged()
	{
		if (GetObject() == null)
			return;

        if(FreezeView)
            return;

		m_descriptionLabel?.SetText(GetObject().Description);
		if (GetObject().IsDone && !m_disappearStarted)
		{
			m_disappearStarted = true;
			StartCoroutine(DisappearFromList());
		}

		// The start button shows only until the quest reports it was started.
		m_startQuestButton?.gameObject.SetActive(!GetObject().WasStarted);
	}

	private void OnStartClick()
	{
		if (!MetaControllers.Initialized) return;

        IComparer myComparer = new MySorter();

		var quest = GetObject();
		int startPrice = quest.StartCost;
		// If the flames object is null the lifted comparison is false, which opens the
		// not-enough-flames window.
		bool flamesEnough = MetaControllers.Instance.Flames.GetObject()?.Count >= startPrice;
		if (flamesEnough)
        {
            m_flameAnims = GameObject.FindGameObjectsWithTag("FlameAnim");
            Array.Sort(m_flameAnims, myComparer);

            // The animation picks the object at index startPrice-1, e.g. cost 3 uses the third by
            // name; out-of-range prices skip the animation but the quest still starts.
            if(startPrice >= 1 && startPrice <= m_flameAnims.Length && m_flameAnims[startPrice-1] != null) {
                FlyTo[] flyTo = m_flameAnims[startPrice-1].GetComponentsInChildren<FlyTo>();
                for(int i=0;i<flyTo.Length;i++) {
                    flyTo[i].SetFlightTarget(m_flameAnimTarget);
                    flyTo[i].FlyStart();
                }    
                AudioManager.PlayOnce(m_flameSound);
            }

			// Removing the listener stops further clicks during the wait from starting the quest
			// again.
			if (m_startQuestButton != null)
				m_startQuestButton.onClick.RemoveListener(OnStartClick);
			StartCoroutine(WaitAndStartQuest());
		}
		else
			WindowManager.Instance.OpenWindow<MetaWindow_NotEnoughFlames>();
	}
    
	private IEnumerator WaitAndStartQuest()
	{
		// Input stays blocked for the wait so the window can't change before all windows close and
		// PayAndStart runs.
		var questWindow = WindowManager.Instance.GetOpenWindow<MetaWindow_Quest>();
		if(questWindow != null)
            questWindow.BlockWindowInput();
		yield return new WaitForSeconds(m_waitTillStart);
		WindowManager.Instance.CloseAllWindows();
		GetObject().PayAndStart();
		yield break;
	}

	public IEnumerator DisappearFromList()
	{
		if (m_tickImage != null)
		{
			// With a tick image, waits 0.5 s, then fills it from 0 to 1 over 0.5 s while the tick
			// effect plays.
			yield return new WaitForSeconds(0.5f);

			PlayTickFXAnim();
			yield return DOTween.To(() => m_tickImage.fillAmount, f => m_tickImage.fillAmount = f, 1, 0.5f)
				.WaitForCompletion();
			
			m_tickFX.Stop();
		}
		yield return new WaitForSeconds(m_waitTillFinish);

		AudioManager.PlayOnce(m_disappearSound);

		var rectTransform = m_movingParent.GetComponent<RectTransform>();
		// Slides the row left by 1.2 of its width, e.g. width 400 at x 0 ends at -480, past its
		// own edge.
		yield return rectTransform.DOAnchorPosX(
			rectTransform.anchoredPosition.x - rectTransform.sizeDelta.x * 1.2f, m_disappearFromListTime, true
		).WaitForCompletion();

		Helpers.SetActive(m_movingMaskHide.gameObject, false);
		
		m_readyToDisappear = true;
		// Subscribing only now means only rows that finished sliding react to the next row
		// created.
		NewViewCreated += OnNewViewCreated;

		var currentQuest = GetObject();

		// A next quest exists when another quest in the group lists this one as unlocking and each
		// of its unlocking quests is done or finished.
		var isNextQuestExist = currentQuest.Group.QuestsList.Any(
			p => p.UnlockingQuests.Contains(currentQuest)
			     && p != currentQuest
			     && !p.UnlockingQuests.Any(
				     r => !r.IsDone && !r.IsFinished
			     )
		);
		
		if(isNextQuestExist)
			TaskWentOut?.Invoke(transform, currentQuest.Group);

		// Checked before Finish: true when every other quest in the group is already finished.
		var lastQuest = !currentQuest.Group.QuestsList.Any(p => p != currentQuest && !p.IsFinished);


		GetObject().Finish();

		if(!lastQuest)
			WindowManager.Instance.GetOpenWindow<MetaWindow_Quest>().RefreshQuestList();
		
	}

	private void PlayTickFXAnim()
	{
		// The tick effect starts at (-15, 3) and moves in two steps, 0.18 s then 0.32 s, along the
		// tick's stroke.
		tickFXRectTransform.anchoredPosition = new Vector2(-15, 3);
		m_tickFXAnim = DOTween.Sequence();
		m_tickFXAnim.Append(tickFXRectTransform.DOAnchorPos(new Vector2(-1, -10), 0.18f));
		m_tickFXAnim.Append(tickFXRectTransform.DOAnchorPos(new Vector2(11, 19), 0.32f));
		m_tickFXAnim.Play();

		m_tickFX.Play();

		AudioManager.PlayOnce(m_doneSound);
	}

	private void OnNewViewCreated(MetaQuestListView view)
	{
		if(gameObject == null)
		{
			Debug.LogError($"{nameof(MetaQuestListView)}:{nameof(OnNewViewCreated)} - {nameof(gameObject)} is null");
			return;
		}
		if(view == null)
		{
			Debug.LogError($"{nameof(MetaQuestListView)}:{nameof(OnNewViewCreated)} - {nameof(view)} is null");
			return;
		}
		if(view.m_movingParent == null)
		{
			Debug.LogError($"{nameof(MetaQuestListView)}:{nameof(OnNewViewCreated)} - {nameof(view)}.{nameof(view.m_movingParent)} is null");
			return;
		}

		AudioManager.PlayOnce(m_appearSound);
		// Hands the subscription from this row to the new one so the next created row links to it.
		NewViewCreated -= OnNewViewCreated;
		view.m_movingParent.localScale = Vector3.zero;
		view.m_movingParent.DOScale(Vector3.one, view.m_appearOnListTime);
		// The new row takes this row's position in the parent's child order.
		view.transform.SetSiblingIndex(transform.GetSiblingIndex());
		NewViewCreated += view.OnNewViewCreated;

		if (m_readyToDisappear && gameObject != null)
			gameObject.SetActive(false);
	}

	/// <summary>
	/// Clears every subscriber of the static event, including other rows' handlers.
	/// </summary>
	private void OnDestroy() => ClearNewViewCreated();
}

public class MySorter : IComparer
{

    int IComparer.Compare(System.Object x, System.Object y)
    {
        // Casts both items to GameObject and orders them by name, ignoring case.
        return( (new CaseInsensitiveComparer()).Compare(((GameObject)x).name, ((GameObject)y).name) );
    }
}
