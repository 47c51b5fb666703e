/*
 * Scrolls an alpha mask's texture offset along one axis from a start value to an end value, then
 * can repeat. OnEnable (when autostart is set) or StartAnimationWithDelay waits the delay once and
 * then starts AnimationWork. AnimationWork moves the offset a little each frame, waits the
 * interval and hands off to OnAnimationWorkFinished. That method starts the next pass only when
 * looping is on. The delay applies only before the first pass; later passes are separated by the
 * interval alone.
 */
using System.Collections;
using Sirenix.OdinInspector;
using ToJ;
using UnityEngine;

public class AlphaMaskAnimator : MonoBehaviour
{
    private enum AnimationDirection
    {
        Horrizontal, Vertical
    }

    [SerializeField]
    private Mask m_alphaMask;
    [SerializeField]
    private bool m_autostart = true;
    [SerializeField]
    private bool m_looped = true;
    [SerializeField]
    private AnimationDirection m_animationDirection;

    /// <summary>
    /// The inspector shows the X offsets only for the horizontal direction and the Y offsets only
    /// for the vertical one; AnimationWork reads only the pair that matches m_animationDirection.
    /// </summary>
    [ShowIf("IsHorrizontal", true)]
    [SerializeField]
    private float m_startOffsetX;
    [ShowIf("IsHorrizontal", true)]
    [SerializeField]
    private float m_endOffsetX;

    [HideIf("IsHorrizontal", true)]
    [SerializeField]
    private float m_startOffsetY;
    [HideIf("IsHorrizontal", true)]
    [SerializeField]
    private float m_endOffsetY;

    [SerializeField]
    private float m_speed;
    [SerializeField]
    private float m_delay;
    [SerializeField]
    private float m_interval;

    /// <summary>
    /// The ShowIf and HideIf attributes above refer to this method by its name string, so the name
    /// and those strings must stay in step.
    /// </summary>
    private bool IsHorrizontal()
    {
        return m_animationDirection == AnimationDirection.Horrizontal;
    }

    public float Speed
    {
        get
        {
            return m_speed;
        }
        set
        {
            m_speed = value;
        }
    }

    public float Delay
    {
        get
        {
            return m_delay;
        }
        set
        {
            m_delay = value;
        }
    }

    public float Interval
    {
        get
        {
            return m_interval;
        }
        set
        {
            m_interval = value;
        }
    }

    /// <summary>
    /// Each time the object is enabled with autostart on, a fresh delay coroutine is started.
    /// </summary>
    private void OnEnable()
    {
        if (m_autostart)
        {
            StartAnimationWithDelay();
        }
    }

    public void StartAnimationWithDelay()
    {
        StartCoroutine(AnimationDelay());
    }

    private void StartAnimation()
    {
        StartCoroutine(AnimationWork());
    }

    private IEnumerator AnimationDelay()
    {
        yield return new WaitForSeconds(m_delay);
        StartCoroutine(AnimationWork());
    }

    /// <summary>
    /// Comparing start and end picks the step sign, so the offset always moves toward the end
    /// value. The offset's other axis is forced to 0. For example, start 0, end 1 and speed 0.5 at
    /// 60 fps add about 0.0083 per frame, so the pass takes about 2 seconds. Only a positive speed
    /// lets the offset reach the end and the loop finish.
    /// </summary>
    private IEnumerator AnimationWork()
    {
        if (m_animationDirection == AnimationDirection.Horrizontal)
        {
            if (m_startOffsetX > m_endOffsetX)
            { 
                m_alphaMask.MainTexOffset = new Vector2(m_startOffsetX, 0);
                // The loop ends on the first frame the offset is at or past the end, so the last
                // value can overshoot the end by up to one frame's step.
                while (m_alphaMask.MainTexOffset.x > m_endOffsetX)
                {
                    m_alphaMask.MainTexOffset -= new Vector2(Time.deltaTime * m_speed, 0);
                    yield return null;
                }
            }
            else
            {
                m_alphaMask.MainTexOffset = new Vector2(m_startOffsetX, 0);
                while (m_alphaMask.MainTexOffset.x < m_endOffsetX)
                {
                    m_alphaMask.MainTexOffset += new Vector2(Time.deltaTime * m_speed, 0);
                    yield return null;
                }
            }
        }
        else
        {
            if (m_startOffsetY > m_endOffsetY)
            {
                m_alphaMask.MainTexOffset = new Vector2(0, m_startOffsetY);
                while (m_alphaMask.MainTexOffset.y > m_endOffsetY)
                {
                    m_alphaMask.MainTexOffset -= new Vector2(0, Time.deltaTime * m_speed);
                    yield return null;
                }
            }
            else
            {
                m_alphaMask.MainTexOffset = new Vector2(0, m_startOffsetY);
                while (m_alphaMask.MainTexOffset.y < m_endOffsetY)
                {
                    m_alphaMask.MainTexOffset += new Vector2(0, Time.deltaTime * m_speed);
                    yield return null;
                }
            }
        }

        // The interval separates passes and also runs after a non-looped pass, before
        // OnAnimationWorkFinished decides whether to restart.
        yield return new WaitForSeconds(m_interval);
        OnAnimationWorkFinished();
    }

    /// <summary>
    /// With looping on, the next pass starts at once, without the initial delay; with looping off,
    /// the offset stays at its last value.
    /// </summary>
    private void OnAnimationWorkFinished()
    {
        if (m_looped)
        {
            StartAnimation();
        }
    }
}
