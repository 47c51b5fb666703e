/*
 * Holds a product and a reward multiplier, which is 1 unless given, as read-only window context.
 */
using MetaModel;

public class ShopPrizeWindowContext
{
    public readonly MetaProduct Product;
    public readonly int RewardMultiplier;

    public ShopPrizeWindowContext(MetaProduct product, int rewardMultiplier = 1)
    {
        Product = product;
        RewardMultiplier = rewardMultiplier;
    }
}
