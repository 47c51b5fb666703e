/// <summary>
/// Whether production is under way or pending.
/// </summary>
public enum ProductionModeType
{
    Producing,
    Pending
}
