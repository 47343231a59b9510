/*
 * Decides when to show the rate-us popup and keeps the player's rating state in a JSON file under
 * the persistent data path. Init loads that file, counts the new session and reports it to the
 * MenuObserver; once game settings arrive, RetrieveSettings registers four threshold interests
 * with the MenuObserver, each carrying a TriggerGroup flag. Notify sets the flag it is handed, and
 * when all three groups are set it opens the popup and clears them. The popup calls back into
 * SetAppReviewed, SetAppRatedPositiveNotNow and GoToReviewPage, each of which saves the file.
 */
using UI;
using System.Collections;
using UnityEngine;
using System.IO;
using Kanga.Utils;
using Core.Analytics;
using UnityEngine.UI;
using Kanga;
using Core.Utils;
using Core.Debugging;
using Core.Audio;
using Core.Localisation;
using Core.Ads;
using KangaObjects;

public class RateAppManager : Core.Utils.MonoSingleton<RateAppManager>, MenuObserver.IDelegate
{
    const string SAVE_FILE = "rate_app_settings.txt";
    const string APP_REVIEWED = "APP_REVIEWED";
    const string APP_RATED_POSITIVE = "APP_RATED_POSITIVE";
    const string SESSIONS_SINCE_RATING_NOT_NOW_KEY = "SESSIONS_SINCE_RATING_NOT_NOW";

    const string MIN_IOS_VERSION_FOR_NATIVE_RATING = "10.3";


    bool m_appReviewed = false;
    bool m_appRatedPositiveNotNow = false;

    const int NUM_INTERESTS = 4;

    TriggerGroup[] m_triggers = new TriggerGroup[3];

    /// <summary>
    /// Starts at 1000 so that, unless the configured threshold is higher, a player who never
    /// pressed Not Now already meets the sessions-since-not-now condition.
    /// </summary>
    int m_sessionsSinceRatingNotNow = 1000;

    ScreenID m_popupScreen = ScreenID.CHALLENGES_SCREEN;

    protected override void Init()
    {
        string fullPath = System.IO.Path.Combine(Application.persistentDataPath, SAVE_FILE);

        if (File.Exists(fullPath))
        {
            string fileContents = File.ReadAllText(fullPath);
            Hashtable savedSettings = JSON.JsonDecode(fileContents) as Hashtable;
            // A missing key reads as null and keeps the field's current value.
            m_appReviewed = ((bool?)savedSettings[APP_REVIEWED] ?? m_appReviewed);
            m_appRatedPositiveNotNow = ((bool?)savedSettings[APP_RATED_POSITIVE] ?? m_appRatedPositiveNotNow);
            m_sessionsSinceRatingNotNow = ((int?)savedSettings[SESSIONS_SINCE_RATING_NOT_NOW_KEY] ?? m_sessionsSinceRatingNotNow);

            // On a new app version the player may be asked again: the counter returns to its high
            // start and the reviewed flag is cleared.
            if (Server.Instance.IsNewVersion)
            {
                m_sessionsSinceRatingNotNow = 1000;
                m_appReviewed = false;
            }
        }

        // Runs on every launch, including the first with no file: a fresh install goes from 1000
        // to 1001, a saved 4 becomes 5.
        m_sessionsSinceRatingNotNow++;
        WriteOutSettings();

        MonoSingleton<MenuObserver>.Instance.FireTrigger(MenuObserver.Triggers.SESSIONS_SINCE_RATING_NOT_NOW, m_sessionsSinceRatingNotNow);
    }

    public void SetPopupScreen(ScreenID screen)
    {
        m_popupScreen = screen;
    }

    private void WriteOutSettings()
    {
        string fullPath = System.IO.Path.Combine(Application.persistentDataPath, SAVE_FILE);

        Hashtable hashTable = new Hashtable();
        hashTable.Add(APP_REVIEWED, m_appReviewed);
        hashTable.Add(APP_RATED_POSITIVE, m_appRatedPositiveNotNow);
        hashTable.Add(SESSIONS_SINCE_RATING_NOT_NOW_KEY, m_sessionsSinceRatingNotNow);
        
        string settingsString = JSON.JsonEncode(hashTable);

        // Deleting first makes AppendText start a new file, so the JSON replaces the old contents
        // instead of following them.
        if (File.Exists(fullPath))
        {
            File.Delete(fullPath);
        }

        StreamWriter sw = File.AppendText(fullPath);
        sw.Write(settingsString);
        sw.Close();
    }
    
    protected override void Awake()
    {
        base.Awake();
        KangaEvents.GameSettingsUpdated += HandleRecievedGameSettings;
    }

    private void HandleRecievedGameSettings()
    {
        // Unsubscribing makes only the first settings update register interests.
        KangaEvents.GameSettingsUpdated -= HandleRecievedGameSettings;

        RetrieveSettings();
    }

    public void RetrieveSettings()
    {
        // A reviewed player gets no interests registered, so the popup is not triggered this
        // session.
        if (m_appReviewed) return;

        GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

        MenuObserver.Interest[] interests = new MenuObserver.Interest[NUM_INTERESTS];

        for (int i = 0; i < m_triggers.Length; i++)
        {
            if (m_triggers[i] == null)
            {
                m_triggers[i] = new TriggerGroup();
            }
        }

        // Each configured count is lowered by one for a GREATER test, so it fires at the count or
        // above: ratingSessionsSinceUpdate 5 gives GREATER 4, met from the fifth session.
        interests[0] = MenuObserver.GenerateInterest(ScreenID.START_SCREEN, MenuObserver.Triggers.SESSIONS_SINCE_UPDATE, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingSessionsSinceUpdate - 1, m_triggers[0]);
        interests[1] = MenuObserver.GenerateInterest(ScreenID.START_SCREEN, MenuObserver.Triggers.SESSIONS_SINCE_RATING_NOT_NOW, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingsessionsSinceNotNow - 1, m_triggers[1]);
        interests[2] = MenuObserver.GenerateInterest(ScreenID.START_SCREEN, MenuObserver.Triggers.TIMES_HIGHSCORE_BEATEN, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingTimesHighScoreBeaten - 1, m_triggers[2]);
        // This interest watches m_popupScreen rather than the start screen, so SetPopupScreen has
        // to be called before this runs to take effect.
        interests[3] = MenuObserver.GenerateInterest(m_popupScreen, MenuObserver.Triggers.COMPLETED_CHALLENGE, Core.Utils.Operator.GREATER, gameSettings.ratingsSettings.ratingChallenges - 1, m_triggers[2]);

        MenuObserver.Observer observer = new MenuObserver.Observer();
        observer.name = this.name;
        observer.interests = interests;
        observer.observerInterface = this;

        MonoSingleton<MenuObserver>.Instance.RegisterInterests(observer);
    }

    public bool IsAppReviewed()
    {
        return m_appReviewed;
    }

    public bool IsRatedPositive()
    {
        return m_appRatedPositiveNotNow;
    }

    public void SetAppRatedPositiveNotNow()
    {
        m_appRatedPositiveNotNow = true;
        // Zero restarts the sessions-since-not-now count, so that condition has to build up again
        // over later launches.
        m_sessionsSinceRatingNotNow = 0;
        WriteOutSettings();
    }

    public void SetAppReviewed()
    {
        m_appReviewed = true;
        WriteOutSettings();
    }

    public void GoToReviewPage()
    {
        // Marked reviewed before the store opens; GoToRateUsPage opens the same link without
        // marking it.
        SetAppReviewed();
        Application.OpenURL(AppStoreURL());
    }

    public void GoToRateUsPage()
    {
        Application.OpenURL(AppStoreURL());
    }

    private string AppStoreURL()
    {
        string storeLink;

        GameSettings gameSettings = MonoSingleton<GameSettingsManager>.Instance.GetGameSettings();

        if (Application.platform == RuntimePlatform.Android)
        {
            storeLink = gameSettings.links.appstoreAndroidURL;
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            storeLink = gameSettings.links.appstoreIOSURL;
        }
        else
        {
            storeLink = gameSettings.links.appstoreURL;
        }

        return storeLink;
    }

    /// <summary>
    /// The button index is not used; the current flags are simply saved again.
    /// </summary>
    public void PopupClosed(int buttonIndex)
    {
        WriteOutSettings();
    }

    class TriggerGroup
    {
        public bool triggered;
    }

    public void Notify(object data)
    {
        // A null argument sets no flag but still runs the all-set check.
        if (data != null)
        {
            ((TriggerGroup)data).triggered = true;
        }

        bool allTriggersDone = true;
        for (int i = 0; i < m_triggers.Length; i++)
        {
            if (!m_triggers[i].triggered)
            {
                allTriggersDone = false;
            }
        }

        // reset
        if (allTriggersDone)
        {
            SendShowRateAppEvent();

            for (int i = 0; i < m_triggers.Length; i++)
            {
                m_triggers[i].triggered = false;
            }
        }
    }
    
    void SendShowRateAppEvent()
    {
        PopupBase.ShowPopup<UI.RateUsPopUp>(RateUsPopUp.PREFAB_NAME);
    }
}
