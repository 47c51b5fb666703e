namespace MetaModel
{
    /// <summary>
    /// Human character type distinguished by class only.
    /// </summary>
    public class MetaNPCHuman : MetaNPC
	{
	}
}
