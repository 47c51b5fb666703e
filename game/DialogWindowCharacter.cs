using AM.MetaSystem;
using AM.Utils;
using DG.Tweening;
using System;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(SingleAnimPlayer))]
public class DialogWindowCharacter : MetaView<MetaModel.MetaNPC>
{
    /// <summary>
    /// Class representing character visual in conversation. Manages visual, scale and color of character.
    /// </summary>
    public enum Position
    {
        Front,
        Back,
        None
    }
        
    [SerializeField] private float m_backScale = 0.5f;
    [SerializeField] private float m_backScaleTime = 0.5f;
    
    private Position                    m_position = Position.None;
    private DialogWindowCharacterVisual m_currentVisualization;
    private DialogWindowCharacterVisual[] m_visualizations;
    private SingleAnimPlayer            m_animPlayerShowHide;
    private const string c_showAnimName = "Base Layer.Show";
    private const string c_hideAnimName = "Base Layer.Hide";

    public float BackScaleTime => m_backScaleTime;

    public MetaModel.MetaNPC NPC => GetObject();
    public string            Name => NPC.ObjectName;

    public static event Action<MetaModel.MetaNPC> CharacterConversationStart;
    public static event Action<MetaModel.MetaNPC> CharacterConversationStop;

    private void Awake()
    {
        m_visualizations    = GetComponentsInChildren<DialogWindowCharacterVisual>();
        m_animPlayerShowHide = GetComponent<SingleAnimPlayer>();
    }

    /// <summary>
    /// Changes the position of the character to specified. Animates scale of the character.
    /// </summary>
    /// <param name="position"></param>
    public void ChangePosition(Position position)
    {
        // Same position again does nothing, so the events and the scale tween fire only on a real
        // change.
        if (m_position == position) return;
        // Only Front counts as speaking; Back and None both shrink the character and raise the
        // stop event.
        if (position == Position.Front)
        {
            CharacterConversationStart?.Invoke(NPC);
            transform.DOScale(Vector3.one, m_backScaleTime).SetEase(Ease.Linear);
        }
        else
        {
            
            CharacterConversationStop?.Invoke(NPC);
            transform.DOScale(new Vector3(m_backScale, m_backScale, m_backScale), m_backScaleTime).SetEase(Ease.Linear);
        }
        m_position = position;
        UpdateColor();
    }

    /// <summary>
    /// Changes emotion of character. Changes and animates visual appearing and color tint.  
    /// </summary>
    /// <param name="emotion"></param>
    public void ChangeEmotion(DialogWindowEnums.Emotions emotion)
    {
        if (m_currentVisualization != null)
        {
            // Same emotion as the current visual is a no-op, so the fade is not replayed.
            if (emotion == m_currentVisualization.Emotion)
            {
                return;
            }
        }
        
        var newVisual = GetVisualizationForEmotion(emotion);
        // A missing emotion can fall back to the visual already shown; this return stops it fading
        // out and straight back in.
        if (newVisual == m_currentVisualization) return;
        // The old visual fades out at the same time as the new one fades in.
        if (m_currentVisualization)
            m_currentVisualization.FadeOut();
        m_currentVisualization = newVisual;
        m_currentVisualization.FadeIn();
        UpdateColor();
    }

    /// <summary>
    /// Changes (or keeps) character visual color according to it's position. Front position with normal color, back position with grey color tint. 
    /// </summary>
    private void UpdateColor()
    {
        if (m_position == Position.Front)
        {
            m_currentVisualization?.ChangeColorToFront();
            return;
        }
        m_currentVisualization?.ChangeColorToBack();
    }

    /// <summary>
    /// Shows character on it's position. Animates showing character.
    /// </summary>
    /// <param name="instant"></param>
    public void Show(bool instant)
    {
        gameObject.SetActive(true);
        m_animPlayerShowHide.PlayAnimation(c_showAnimName, null);
    }
    
    /// <summary>
    /// Hides character (animated or instant). Animates hiding character.
    /// </summary>
    /// <param name="instant"></param>
    public void Hide(bool instant)
    {
        // Instant hide disables the object at once; otherwise only the hide animation runs and the
        // object stays active.
        if (instant)
        {
            gameObject.SetActive(false);
            return;
        }
        m_animPlayerShowHide.PlayAnimation(c_hideAnimName, null);
    }

    /// <summary>
    /// Gets visualization of character matching target emotion. If there is no visual for that emotion fallback to default one.
    /// </summary>
    private DialogWindowCharacterVisual GetVisualizationForEmotion(DialogWindowEnums.Emotions emotion)
    {
        // SingleOrDefault throws if two child visuals share the same emotion, so each emotion must
        // be on at most one visual.
        var match = m_visualizations.SingleOrDefault(s => s.Emotion == emotion);
        if (match != null) return match;
        Debug.Log($"No specific visualization for emotion {emotion} will show default one");
        match = m_visualizations.SingleOrDefault(s => s.Emotion == DialogWindowEnums.Emotions.Neutral);
        if (match != null) return match;
        // With no Neutral visual the first child is used; with no visuals at all null is returned.
        if (m_visualizations.Length > 0)
            return m_visualizations[0];
        return null;
    }

}
