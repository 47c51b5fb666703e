/// <summary>
/// Plain data holder grouping a match-3 level, flow flags, moves used, seed and background.
/// </summary>
public class Match3LevelContext
{
	public MetaMatch3Level metaLevel;
	public bool initialFlow;
	public bool enteredFree;
	public int movesUsed;
	public int seed;
	public AM.LazySystem.LazyPrefab background;
}
