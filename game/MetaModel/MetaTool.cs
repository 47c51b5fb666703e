/*
 * A power-up that adds an IsFree flag, which MetaAwake clears after base setup.
 */
namespace MetaModel
{
	public class MetaTool : MetaPowerUp
	{
		#region Properties
		public bool IsFree { get; set; }
		#endregion Properties

		protected override void MetaAwake()
		{
			base.MetaAwake();
			IsFree = false;
		}
	}
}
