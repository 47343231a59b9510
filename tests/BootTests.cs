/*
 * Boots the game as its scene does and checks that the managers exist and an interstitial is
 * ready, and that the boot partner promotion plays before the partner banner, which appears only
 * once the popup is closed.
 */
using Core.Ads;
using Kanga;
using Xunit;

public class BootTests : GameTest
{
    [Fact]
    public void BootCreatesTheManagersTriesTheBootPromotionThenLoadsTheBanner()
    {
        Boot();
        Assert.NotNull(Find<AdsManager>());
        Assert.NotNull(Find<RateAppManager>());
        Assert.NotNull(Find<GameSettingsManager>());
        Assert.NotNull(Find<CrossPromotionManager>());
        Assert.True(Find<AdsManager>().IsInterstitialReady());
        Assert.True(Logged("CrossPromotion boot playing PartnerRunner"));
        Find<CrossPromotionInterstitialPopup>().PressedX();
        Wait(0.1);
        Assert.True(Logged("CrossPromotion banner playing PartnerPuzzle"));
    }
}
