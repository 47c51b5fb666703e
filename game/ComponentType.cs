/// <summary>
/// Names a set of Unity component types, from Transform to Text.
/// </summary>
public enum ComponentType
{
    Transform,
    SpriteRenderer,
    CanvasGroup,
    Image,
    LayoutElement,
    RectTransform,
    Text
}
