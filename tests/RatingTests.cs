/*
 * Tests the rate-app flow: the state RateAppManager saves in rate_app_settings.txt under the data
 * path, the MenuObserver triggers that decide when the rating popup appears, and the popup's
 * answers to high and low ratings. Each Launch counts a session. ShowPopup boots the game and
 * opens the popup directly so its buttons can be pressed.
 */
using System.Collections;
using System.IO;
using Kanga.Utils;
using UI;
using UnityEngine;
using Xunit;
using static UI.MenuObserver.Triggers;

public class RatingTests : GameTest
{
    /// <summary>
    /// This line is logged each time the rating popup opens, so counting it counts popups.
    /// </summary>
    private const string POPUP = "ShowPopup Prefabs/Popups/RateUsPopup";

    private static string SaveFile => Path.Combine(Application.persistentDataPath, "rate_app_settings.txt");

    private static RateUsPopUp ShowPopup()
    {
        Boot();
        RateUsPopUp popup = PopupBase.ShowPopup<RateUsPopUp>(RateUsPopUp.PREFAB_NAME);
        Wait(0.1);
        return popup;
    }

    [Fact]
    public void StateIsSavedAsJsonAndEachLaunchCountsASession()
    {
        // Writing the file before first access makes the manager load it: the review flag is read,
        // the session counter is logged as 1001, and the state is saved back as JSON with both
        // keys.
        File.WriteAllText(SaveFile, "{\"APP_REVIEWED\":true}");
        Assert.True(RateAppManager.Instance.IsAppReviewed());
        Assert.True(Logged("MenuObserver: SESSIONS_SINCE_RATING_NOT_NOW = 1001"));
        Hashtable saved = (Hashtable)JSON.JsonDecode(File.ReadAllText(SaveFile));
        Assert.Equal(1001, saved["SESSIONS_SINCE_RATING_NOT_NOW"]);
        Assert.Equal(true, saved["APP_REVIEWED"]);

        Launch();
        Assert.True(RateAppManager.Instance.IsAppReviewed());
        Assert.True(Logged("SESSIONS_SINCE_RATING_NOT_NOW = 1002"));

        // Launch sets the version to 1.0, so setting 1.1 after it counts as an update: the review
        // flag is cleared and the counter is back at 1001.
        Launch();
        Application.version = "1.1";
        Assert.False(RateAppManager.Instance.IsAppReviewed());
        Assert.True(Logged("SESSIONS_SINCE_RATING_NOT_NOW = 1001"));
    }

    [Fact]
    public void PopupShowsOnceAllThreeTriggerGroupsPassOnTheStartScreen()
    {
        Boot();
        MenuObserver observer = MenuObserver.Instance;
        observer.SetCurrentScreen(ScreenID.START_SCREEN);
        // Two fires each of the session and high-score triggers are not enough. A third session
        // fire shows the popup once, and returning to the start screen does not show it again.
        observer.FireTrigger(SESSIONS_SINCE_UPDATE, 2);
        observer.FireTrigger(TIMES_HIGHSCORE_BEATEN, 2);
        Assert.False(Logged(POPUP));
        observer.FireTrigger(SESSIONS_SINCE_UPDATE, 3);
        Assert.Equal(1, Count(POPUP));
        observer.SetCurrentScreen(ScreenID.START_SCREEN);
        Assert.Equal(1, Count(POPUP));
    }

    [Fact]
    public void ChallengesCountOnTheirScreenAndAReviewedAppIsNeverAsked()
    {
        Boot();
        MenuObserver observer = MenuObserver.Instance;
        observer.FireTrigger(SESSIONS_SINCE_UPDATE, 3);
        observer.FireTrigger(COMPLETED_CHALLENGE, 2);
        observer.SetCurrentScreen(ScreenID.START_SCREEN);
        Assert.False(Logged(POPUP));
        // Completed challenges count only on the challenges screen, and once the app is marked
        // reviewed the next launch registers no triggers.
        observer.SetCurrentScreen(ScreenID.CHALLENGES_SCREEN);
        Assert.True(Logged(POPUP));

        RateAppManager.Instance.SetAppReviewed();
        Launch();
        Boot();
        Assert.False(Logged("registered"));
    }

    [Fact]
    public void HighRatingShowsRateAtOnceAndConfirmOpensTheStore()
    {
        RateUsPopUp popup = ShowPopup();
        Assert.True(Logged("Text m_title: Enjoying Example Racing Game?"));
        // The store link depends on the platform, so Android is set before rating. Four stars
        // shows Rate at once, and after 0.4 seconds m_stars3 is filled and m_stars4 is not.
        Application.platform = RuntimePlatform.Android;
        popup.OnStarPressed(4);
        Assert.True(Logged("Text m_buttonText: Rate"));
        Assert.True(Logged("Analytics rate_us_pressed rating=4"));
        Wait(0.4);
        Assert.True(Logged("Animation m_stars3: FilledIn"));
        Assert.False(Logged("Animation m_stars4: FilledIn"));

        popup.OnConfirmPressed();
        Assert.True(Logged("OpenURL https://example.com/store/android/racing-game"));
        Assert.True(RateAppManager.Instance.IsAppReviewed());
        Assert.Null(Find<RateUsPopUp>());
    }

    [Fact]
    public void LowRatingShowsFeedbackAfterADelayAndConfirmOpensTheMail()
    {
        RateUsPopUp popup = ShowPopup();
        // The last press wins. One star fills no stars, and the feedback text appears between 1.4
        // and 1.6 seconds. Confirming opens a mail with the player id and leaves the app
        // unreviewed.
        popup.OnStarPressed(3);
        popup.OnStarPressed(1);
        Wait(1.4);
        Assert.False(Logged("Animation m_stars1: FilledIn"));
        Assert.False(Logged("Animation m_stars2: FilledIn"));
        Assert.False(Logged("Text m_buttonText"));
        Wait(0.2);
        Assert.True(Logged("Text m_buttonText: Send feedback"));
        popup.OnConfirmPressed();
        Assert.True(Logged("OpenURL mailto:feedback@example.com?subject=Example%20Racing%20Game%20feedback&body=Write%20your%20feedback%20above%20this%20line.%20Player%20id%3A%20" + PlayerHandler.Instance.GetPlayerID()));
        Assert.False(RateAppManager.Instance.IsAppReviewed());
    }

    [Fact]
    public void NotNowKeepsAskingAfterAHighRatingOnly()
    {
        RateUsPopUp popup = ShowPopup();
        // After a high rating, Not now and a visit to the store page leave the app unreviewed. On
        // the next run the counter is 1, and a second Not now marks the app reviewed.
        popup.OnStarPressed(5);
        popup.OnNotNowPressed();
        Assert.False(RateAppManager.Instance.IsAppReviewed());
        RateAppManager.Instance.GoToRateUsPage();
        Assert.True(Logged("OpenURL https://example.com/store/racing-game"));
        Assert.False(RateAppManager.Instance.IsAppReviewed());
        Launch();
        popup = ShowPopup();
        Assert.Contains("MenuObserver: SESSIONS_SINCE_RATING_NOT_NOW = 1", m_log);
        popup.OnNotNowPressed();
        Assert.True(RateAppManager.Instance.IsAppReviewed());
    }
}
