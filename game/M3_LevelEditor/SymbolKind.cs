namespace M3_LevelEditor
{
    /// <summary>
    /// Kind of the editor symbol shown for a cell's content; stored on M3_EditorContentSymbol.
    /// </summary>
    public enum SymbolKind
    {
        Normal,
        Pipe,
        Wall,
        Bird,
        Feather,
        FeatherEater,
        Cloud,
        RabbitGrass1,
        RabbitGrass2,
        RabbitGrass3,
        Coconut,
        Coconut2,
        Coconut3,
        Grass1,
        Grass2,
        Grass3,
        Grass4,
        Grass5,
        Squid,
        Spawner,
        Bomb,
        ColorBomb,
        Fly,
        Row,
        Column,
        PaintBomb,
        Empty
    }
}
