/// <summary>
/// Carries the level, its path and a progress-bar animation flag into the explore window.
/// </summary>
public class MetaAlternativeLevelExploreContext
{
	public MetaMatch3Level Level;
	public MetaLevelPath   Path;
	public bool AnimateProgressBar;
}
