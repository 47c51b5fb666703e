/// <summary>
/// Window context that carries the lottery configuration.
/// </summary>
public class LotteryWindowContext
{
    public MetaLotteryConfiguration Configuration;

    public LotteryWindowContext(MetaLotteryConfiguration configuration)
    {
        Configuration = configuration;
    }
}
