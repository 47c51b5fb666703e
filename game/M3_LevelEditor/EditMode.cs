namespace M3_LevelEditor
{
    /// <summary>
    /// How the editor applies edits; set from a UI index through SetEditMode(int).
    /// </summary>
    public enum EditMode
    {
        Select,
        Brush
    }
}
