namespace M3_LevelEditor
{
    /// <summary>
    /// Cell content picked in the editor; cast from a UI index in ChangeKindForSelected(int).
    /// </summary>
    public enum EditKind
    {
        Orb,
        Fish,
        LineHor,
        LineVer,
        Bomb,
        PaintBomb,
        ColorBomb,
        Grass,
        GrassStage2,
        GrassStage3,
        Squid,
        Bird,
        Skip,
        Wall,
        Cloud,
        Licorice,
        Empty,
        Feather,
        FeatherEater,
        RabbitGrass,
        RabbitGrassStage2,
        RabbitGrassStage3,
        SpawnerStage3,
        GrassStage4,
        GrassStage5,
        LicoriceStage2,
        LicoriceStage3
    }
}
