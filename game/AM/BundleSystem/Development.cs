/*
 * Declares the BundleSystem logging channel used by this namespace's development logs.
 */
namespace AM.BundleSystem
{
    [DevelopmentChannel("BundleSystem", Color = "olive")]
    internal class Development : DevelopmentBase<Development>
    {
    }
}
