/*
 * Tests the settings panel by calling its button handlers directly and checking the results in
 * GameTest's log of audio, animation, URL, popup and analytics entries, along with the audio and
 * ads state. Each test first opens the panel through Open, then presses handlers in a set order
 * and asserts what was logged.
 */
using Core.Ads;
using Core.Audio;
using Kanga.Market;
using UnityEngine.UI;
using Xunit;

public class SettingsTests : GameTest
{
    /// <summary>
    /// Loads the widget and activates it; the first test expects the cross promotion and the sound
    /// toggle animation to appear right after this activation.
    /// </summary>
    private static SettingsWidget Open()
    {
        SettingsWidget panel = Widget<SettingsWidget>("Widgets/SettingsWidget");
        panel.gameObject.SetActive(true);
        return panel;
    }

    [Fact]
    public void OpeningShowsTheSoundStateAndClosingRemovesTheCrossPromotion()
    {
        SettingsWidget panel = Open();
        Assert.NotNull(Find<CrossPromotionAmbient>());
        Assert.True(Logged("Animation m_soundToggle: AudioOn"));
        // The first Text found is expected to start hidden.
        Assert.False(Find<Text>().gameObject.activeSelf);
        panel.OnClosePressed();
        Assert.Null(Find<CrossPromotionAmbient>());
        Assert.False(panel.gameObject.activeSelf);
        Assert.True(Logged("Audio play buttonBack"));
    }

    [Fact]
    public void SoundToggleIsThePlayersKeptChoiceReportedOnlyOnANetChange()
    {
        SettingsWidget panel = Open();
        panel.OnSoundTogglePressed();
        Assert.False(AudioManager.Instance.AudioEnabled);
        Assert.True(Logged("Animation m_soundToggle: AudioOn2Off"));
        panel.OnSoundTogglePressed();
        Assert.True(Logged("Animation m_soundToggle: AudioOff2On"));
        panel.OnClosePressed();
        // The two presses cancel out, so closing sends no audio_toggled event; analytics reports
        // only a net change from the state at opening.
        Assert.False(Logged("audio_toggled"));

        // Reactivating reopens the same panel; a single press followed by close is a net change to
        // off.
        panel.gameObject.SetActive(true);
        panel.OnSoundTogglePressed();
        panel.OnClosePressed();
        Assert.True(Logged("Analytics audio_toggled enabled=False"));
        // After Launch restarts the game, audio is still off, so the player's choice is kept
        // across launches.
        Launch();
        Open();
        Assert.False(AudioManager.Instance.AudioEnabled);
        Assert.True(Logged("Animation m_soundToggle: AudioOff"));
    }

    [Fact]
    public void FeedbackMailOpensAnEscapedMailtoWithThePlayerId()
    {
        Open().OnMailPressed();
        Assert.True(Logged("Audio play buttonPositive"));
        Assert.True(Logged("OpenURL mailto:feedback@example.com?subject=Example%20Racing%20Game%20feedback&body=Write%20your%20feedback%20above%20this%20line.%20Player%20id%3A%20" + PlayerHandler.Instance.GetPlayerID()));
        Assert.True(Logged("Analytics email_feedback_clicked"));
    }

    [Fact]
    public void SocialLinksOpenOnline()
    {
        SettingsWidget panel = Open();
        panel.OnTwitterPressed();
        panel.OnFacebookPressed();
        Assert.True(Logged("OpenURL https://twitter.com/ExampleRacingGame"));
        Assert.True(Logged("Analytics twitter_clicked"));
        Assert.True(Logged("OpenURL https://www.facebook.com/ExampleRacingGame/"));
        Assert.True(Logged("Analytics facebook_clicked"));
    }

    [Fact]
    public void OfflineLinksShowOnlyTheNoConnectionPopup()
    {
        SettingsWidget panel = Open();
        Online(false);
        // Clears the log after going offline so that only entries from the three presses below are
        // counted.
        m_log.Clear();
        panel.OnMailPressed();
        panel.OnTwitterPressed();
        panel.OnFacebookPressed();
        // Each press shows one no-connection popup and plays no click sound.
        Assert.Equal(3, Count("ShowPopup Prefabs/PopUps/PopUpNoConnection"));
        Assert.False(Logged("OpenURL"));
        Assert.False(Logged("Audio play"));
    }

    [Fact]
    public void RestorePurchasesTurnsAdsOffOnlyWhenNoAdsIsOwned()
    {
        AdsManager ads = AdsManager.Instance;
        ads.EnableBannerAds(true);
        Wait(0.3);
        SettingsWidget panel = Open();
        // With no-ads not owned, restoring purchases leaves ads enabled.
        panel.OnRestorePurchases();
        Assert.True(ads.GetAdsEnabled());

        // Once no-ads is owned, a second restore disables ads and removes the banner.
        ProductManager.Instance.MarkNoAdsOwned();
        panel.OnRestorePurchases();
        Assert.False(ads.GetAdsEnabled());
        Assert.True(Logged("IronSource banner removed"));
    }
}
