/*
 * A power-up subtype with no members of its own, used as the base of the booster classes.
 */
namespace MetaModel
{
	public class MetaBooster : MetaPowerUp
	{
	}
}
