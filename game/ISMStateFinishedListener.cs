/// <summary>
/// Callback invoked when an SM state reports that it has finished.
/// </summary>
public interface ISMStateFinishedListener
{
    void OnSMStateFinished();
}
