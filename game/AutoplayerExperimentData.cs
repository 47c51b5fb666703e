/// <summary>
/// Holds one autoplayer run's result; ToString writes it as a CSV row whose column order matches
/// the static header line.
/// </summary>
public class AutoplayerExperimentData
{
    public int runId;
    public int seed;
    public bool win;
    public int movesLeft;
    public int task1Left;
    public int task2Left;
    public int task3Left;

    public override string ToString()
    {
        return $"{runId},{seed},{win},{movesLeft},{task1Left},{task2Left},{task3Left}";
    }

    public static string header = "runId,seed,win,movesLeft,task1Left,task2Left,task3Left";
}
