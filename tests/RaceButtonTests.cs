/*
 * Tests the in-race widgets, each built from its prefab with Widget, by sending game events,
 * pressing buttons and moving simulated time. It checks the animations, level progress and video
 * plays they log. Crash sends the car-crash events that count as failed attempts, which the
 * skip-level and race-helper buttons wait for. Waits just past IronSourceEvents.AD_SECONDS let a
 * rewarded video finish and its reward land.
 */
using Xunit;

public class RaceButtonTests : GameTest
{
    /// <summary>
    /// Sends the car-crashed event the given number of times in a row, and none for zero.
    /// </summary>
    private static void Crash(int times)
    {
        for (int i = 0; i < times; i++)
        {
            GameEvents.SendCarCrashedEvent();
        }
    }

    [Fact]
    public void SkipLevelButtonSlidesInAfterFailsAndItsVideoSkipsTheLevel()
    {
        SkipLevelButton skip = Widget<SkipLevelButton>("Widgets/SkipLevelButton");
        // Four crashes are not enough, and the fifth makes the button slide in.
        Crash(4);
        Assert.False(Logged("Animation SkipLevelButton: SlideInB"));
        Crash(1);
        Assert.True(Logged("Animation SkipLevelButton: SlideInB"));

        // Watching the video to its end moves to level 1 and unlocks it, hides the track helper
        // button, slides the skip button out and records the use.
        skip.OnPressedButton();
        Wait(IronSourceEvents.AD_SECONDS + 0.5);
        Assert.Equal(1, LevelManager.Instance.GetCurrentLevelIndex());
        Assert.Equal(1, SkidzSaveManager.GetMaxLevelUnlocked());
        Assert.False(Find<ShowTrackHelperButton>().gameObject.activeSelf);
        Assert.True(Logged("Animation SkipLevelButton: SlideOut"));
        Assert.True(Logged("skip_level_used = True"));
    }

    [Fact]
    public void SkipLevelButtonStaysHiddenOnAnEarlierLevelOrOffline()
    {
        // The button is built while level 2 is unlocked and stays hidden after going offline,
        // logging Hidden twice. Back online, a new game slides it in and the race start slides it
        // out.
        Crash(5);
        SkidzSaveManager.SetMaxLevelUnlocked(2);
        Widget<SkipLevelButton>("Widgets/SkipLevelButton");
        SkidzSaveManager.SetMaxLevelUnlocked(0);
        Online(false);
        GameEvents.SendNewGameStartedEvent();
        Assert.False(Logged("Animation SkipLevelButton: SlideIn"));
        Assert.Equal(2, Count("Animation SkipLevelButton: Hidden"));

        Online(true);
        GameEvents.SendNewGameStartedEvent();
        GameEvents.SendRaceStartedEvent();
        Assert.True(Logged("Animation SkipLevelButton: SlideIn"));
        Assert.True(Logged("Animation SkipLevelButton: SlideOut"));
    }

    [Fact]
    public void SkipLevelPressedOfflineShowsTheNoConnectionPopup()
    {
        Crash(5);
        SkipLevelButton skip = Widget<SkipLevelButton>("Widgets/SkipLevelButton");
        Online(false);
        // Pressed offline, the button opens the no-connection popup and the level stays at 0.
        skip.OnPressedButton();
        Assert.NotNull(Find<PopupNoConnection>());
        Assert.Equal(0, LevelManager.Instance.GetCurrentLevelIndex());
    }

    [Fact]
    public void RaceHelperVideoTurnsTheHelperOnThenPressesToggleIt()
    {
        // Two crashes before the widget and one after, then a new game, bring the helper button
        // in.
        Crash(2);
        ShowTrackHelperButton helper = Widget<ShowTrackHelperButton>("Widgets/ShowTrackHelperButton");
        Assert.False(Logged("RacingLineSlideIn"));
        Crash(1);
        GameEvents.SendNewGameStartedEvent();
        Assert.True(Logged("Animation ShowTrackHelperButton: RacingLineSlideIn"));

        // The first press plays a video that turns the helper on. Later presses only toggle it off
        // and on without another video, and a race start slides the button out.
        helper.OnPressedButton();
        Wait(IronSourceEvents.AD_SECONDS + 0.5);
        Assert.True(LevelManager.Instance.IsHelperActive());
        Assert.True(Logged("Animation m_toggle: RaceLineSwitchOnState"));
        helper.OnPressedButton();
        Assert.False(LevelManager.Instance.IsHelperActive());
        Assert.True(Logged("Animation m_toggle: RaceLineSwitchOnToOff"));
        helper.OnPressedButton();
        Assert.True(Logged("Animation m_toggle: RaceLineSwitchOffToOn"));
        GameEvents.SendRaceStartedEvent();
        Assert.True(Logged("Animation ShowTrackHelperButton: RacingLineSlideOut"));

        // Pressing after the slide-out still leaves one video played in total, and after a
        // relaunch the toggle shows its off state.
        helper.OnPressedButton();
        Assert.Equal(1, Count("IronSource rewarded video playing"));
        Launch();
        Widget<ShowTrackHelperButton>("Widgets/ShowTrackHelperButton");
        Assert.True(Logged("Animation m_toggle: RaceLineSwitchOffState"));
    }

    [Fact]
    public void TapToStartComesInOnEachNewGameAndStartsTheCar()
    {
        TapToStart tap = Widget<TapToStart>("Widgets/TapToStart");
        int started = 0;
        // Counts CarStarted so the test can check that one start press starts the car exactly
        // once.
        GameEvents.CarStarted += () => started++;
        GameEvents.SendNewGameStartedEvent();
        Assert.True(Logged("Animation TapToStart: BoxIn"));
        tap.OnStartPressed();
        Assert.True(Logged("Audio play raceStart"));
        Assert.True(Logged("Animation TapToStart: Tapped"));
        Assert.Equal(1, started);
    }

    [Fact]
    public void OneLastChanceCountsDownUnlessItsVideoIsAskedFor()
    {
        WatchVideoTimeSensitive button = Widget<WatchVideoTimeSensitive>("Widgets/WatchVideoTimeSensitive");
        int timedOut = 0;
        int videoDone = 0;
        button.SetAdCallback(() => videoDone++, "OneLastChance");
        button.SetAnimCallback(() => timedOut++);
        button.gameObject.SetActive(true);
        // The countdown runs out between 4.8 and 5.2 seconds after activation and runs the anim
        // callback once.
        Wait(4.8);
        Assert.Equal(0, timedOut);
        Wait(0.4);
        Assert.Equal(1, timedOut);

        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);
        // Reactivating restarts the countdown. Asking for the video stops it, a double press plays
        // only one video, and the reward runs the ad callback once with no timeout.
        button.OnAddRewardPressed();
        button.OnAddRewardPressed();
        Wait(10);
        Assert.Equal(1, videoDone);
        Assert.Equal(1, timedOut);
        Assert.Equal(1, Count("IronSource rewarded video playing"));

        // A skipped video gives no reward and ends the chance.
        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);
        // The -1 closes the video early as skipped, so the anim callback runs instead and its
        // count reaches 2.
        IronSource.Agent.closeNextRewardedVideoEarly(-1);
        button.OnAddRewardPressed();
        Wait(10);
        Assert.Equal(1, videoDone);
        Assert.Equal(2, timedOut);
    }

    [Fact]
    public void OneLastChancePressedOfflineShowsTheNoConnectionPopup()
    {
        WatchVideoTimeSensitive button = Widget<WatchVideoTimeSensitive>("Widgets/WatchVideoTimeSensitive");
        button.SetAdCallback(() => { }, "OneLastChance");
        button.gameObject.SetActive(true);
        // Offline the reward press opens the no-connection popup, and its close button destroys
        // it.
        Online(false);
        button.OnAddRewardPressed();
        Assert.NotNull(Find<PopupNoConnection>());
        Find<PopupNoConnection>().OnClosePressed();
        Assert.Null(Find<PopupNoConnection>());
    }
}
