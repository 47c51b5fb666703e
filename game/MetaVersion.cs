/*
 * Save archive versions; Meta reports Current, 0.2.0, as its save version.
 */
using AM.SaveSystem;

public static class MetaVersion
{
	public static readonly ArchiveVersion Initial = new ArchiveVersion(0, 1, 0);
	public static readonly ArchiveVersion Current = new ArchiveVersion(0, 2, 0);
}
