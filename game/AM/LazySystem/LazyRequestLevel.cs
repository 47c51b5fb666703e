/*
 * Request levels ranked by declaration order, which BumpRequestLevel compares; aliases share
 * values.
 */
namespace AM.LazySystem
{
    public enum LazyRequestLevel
    {
        NotRequired,
        RequiredSoon,
        RequiredNow,

        Desired = RequiredSoon,
        Request = RequiredSoon,
        BackgroundDownload = RequiredSoon,
        Required = RequiredNow
    }
}
