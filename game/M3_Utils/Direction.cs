namespace M3_Utils
{
    /// <summary>
    /// Board directions; board y grows downward, so Down is (0, 1). The order matches
    /// M3_Helpers' direction vectors: +1 turns left, +2 is the opposite, None stays last.
    /// </summary>
    public enum Direction
    {
        Down,
        Left,
        Up,
        Right,
        None
    }
}
