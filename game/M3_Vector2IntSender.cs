/*
 * Button component that reads two input fields as integers and raises a Vector2Int event on click.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class M3_Vector2IntSender : MonoBehaviour
{
    [System.Serializable]
    public class Vector2IntUnityEvent : UnityEngine.Events.UnityEvent<Vector2Int> { }
    public Vector2IntUnityEvent OnVector2IntReady;

    [SerializeField] InputField m_xInput;
    [SerializeField] InputField m_yInput;

    Button button;
    public void Awake()
    {
        button = GetComponent<Button>();
        // The listener is added in code, so the button needs no inspector binding for it.
        button.onClick.AddListener(TryToPrepareAndInvoke);
    }
    public void TryToPrepareAndInvoke()
    {
        bool x = int.TryParse(m_xInput.text, out int xValue);
        bool y = int.TryParse(m_yInput.text, out int yValue);

        // Both fields must parse; "4" with "x" raises nothing, and nothing is reported.
        if (x && y)
        {
            Vector2Int vector2Int = new Vector2Int(xValue, yValue);
            OnVector2IntReady.Invoke(vector2Int);
        }
    }
}
