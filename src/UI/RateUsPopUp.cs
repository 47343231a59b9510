/*
 * Runs the rate-us dialog: a row of star animators, a title and message, and one action button
 * hidden until a rating settles. A star press fills the chosen stars in turn and compares the
 * rating with the configured review threshold; above it the button becomes Rate at once, otherwise
 * it becomes Feedback after a short delay, and from then on further presses are ignored. Confirm
 * sends a high rating to the store review page and a low one to a feedback email, while Not Now
 * records a deferral or a final answer in RateAppManager.
 */
using Core.Analytics;
using System;

namespace UI
{
    using Core.Utils;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    public class RateUsPopUp : PopupBase
    {
        public const string PREFAB_NAME = "Prefabs/Popups/RateUsPopup";

        private const float SHOW_BUTTON_DELAY = 1.5f;
        [SerializeField] private Animator[] m_stars;
        [SerializeField] private Text m_title;
        [SerializeField] private Text m_content;
        [SerializeField] private Text m_buttonText;
        [SerializeField] private Button m_button;

        /// <summary>
        /// Zero until a star is pressed; the handlers treat zero as a low rating whenever the
        /// threshold is zero or more.
        /// </summary>
        private int m_rating = 0;
        private bool m_rated = false;

        private Coroutine m_showButtonsCoroutine;
        private readonly List<Coroutine> m_starFillCoroutines = new List<Coroutine>();

        const string SFX_POPUP_APPEARS = "dialogPopup";
        const string SFX_PRESSED_STAR = "select";
        const string SFX_NOT_NOW = "back";
        const string SFX_LEAVE_FEEDBACK = "buttonClick";
        const string SFX_CONFIRM = "buttonClick";

        const string TEXT_TITLE = "RatingWidget.Title";
        const string TEXT_GAMENAME = "Generic.GameName";
        const string TEXT_PLEASERATE = "RatingWidget.PleaseRate";
        const string TEXT_FEEDBACK = "RatingWidget.Feedback";
        const string TEXT_RATE = "RatingWidget.Rate";

        const string ANIM_EMPTY = "Empty";
        const string ANIM_FILLEDIN = "FilledIn";
        const string ANIM_FILLEDLOOP = "FilledLoop";

        const float STAR_DELAY = 0.1f;

        protected override void Start()
        {
            // The localised title is a format string with the game name filled in.
            m_title.text = string.Format(Core.Localisation.TextManager.Get(TEXT_TITLE), Core.Localisation.TextManager.Get(TEXT_GAMENAME));
            m_content.text = Core.Localisation.TextManager.Get(TEXT_PLEASERATE);
            m_button.gameObject.SetActive(false);

            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(SFX_POPUP_APPEARS);
        }

        public void OnStarPressed(int number)
        {
            // Set once the button is shown, which locks in the chosen rating.
            if (m_rated)
            {
                return;
            }

            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(SFX_PRESSED_STAR);
            KangaObjects.GameSettings gameSettings = Core.Utils.MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();

            m_rating = number;
            // Fills still pending from an earlier press are stopped first. Stars up to the rating
            // fill in STAR_DELAY apart, and the rest reset to empty. A rating of 3 fills star 0 at
            // 0 s, star 1 at 0.1 s and star 2 at 0.2 s.
            m_starFillCoroutines.ForEach(StopCoroutine);
            m_starFillCoroutines.Clear();
            for (int i = 0; i < m_stars.Length; ++i)
            {
                if (i < m_rating)
                {
                    m_stars[i].Play(ANIM_EMPTY);                    
                    m_starFillCoroutines.Add(StartCoroutine(ShowStarCoroutine(i, i * STAR_DELAY)));
                }
                else
                {
                    m_stars[i].Play(ANIM_EMPTY);                    
                }
            }
        
            // Example with a threshold of 3: a rating of 4 or 5 shows Rate straight away, while 1
            // to 3 waits for the delayed coroutine. Stopping that coroutine here means a low press
            // followed by a high one within the delay ends on Rate.
            if (m_rating > gameSettings.ratingsSettings.ratingReviewThreshold)
            {
                m_buttonText.text = Core.Localisation.TextManager.Get(TEXT_RATE);
                m_button.gameObject.SetActive(true);
                if (m_showButtonsCoroutine != null)
                {
                    StopCoroutine(m_showButtonsCoroutine);
                }
                m_rated = true;
                Dispatcher.SendEvent("rate_us_pressed", "rating", m_rating.ToString());
            }
            else
            {
                if (m_showButtonsCoroutine != null)
                {
                    StopCoroutine(m_showButtonsCoroutine);
                }

                // A low rating can still be changed during the delay, since m_rated stays false
                // until the coroutine ends; each new press restarts the wait.
                m_showButtonsCoroutine = StartCoroutine(ShowButtonsCoroutine());
            }
        }

        private IEnumerator ShowStarCoroutine(int starIndex, float delay)
        {
            yield return new WaitForSeconds(delay);

            m_stars[starIndex].Play(ANIM_FILLEDIN);
        }

        private IEnumerator ShowButtonsCoroutine()
        {
            yield return new WaitForSeconds(SHOW_BUTTON_DELAY);
            m_buttonText.text = Core.Localisation.TextManager.Get(TEXT_FEEDBACK);
            m_button.gameObject.SetActive(true);
            m_rated = true;
            Dispatcher.SendEvent("rate_us_pressed", "rating", m_rating.ToString());
        }

        public void OnNotNowPressed()
        {
            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(SFX_NOT_NOW);

            KangaObjects.GameSettings gameSettings = Core.Utils.MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();
            
            // A high rating deferred sets the positive-not-now flag and restarts the session
            // count; a low or missing rating marks the app reviewed, so RetrieveSettings registers
            // nothing on later launches until a new app version clears it.
            if(m_rating > gameSettings.ratingsSettings.ratingReviewThreshold)
            {
                Core.Utils.MonoSingleton<RateAppManager>.Instance.SetAppRatedPositiveNotNow();
            }
            else
            {
                Core.Utils.MonoSingleton<RateAppManager>.Instance.SetAppReviewed();
            }
            Close();
            
        }

        public void OnConfirmPressed()
        {
            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(SFX_CONFIRM);

            KangaObjects.GameSettings gameSettings = Core.Utils.MonoSingleton<Kanga.GameSettingsManager>.Instance.GetGameSettings();

            // Same threshold split as OnStarPressed, so the action matches the label the button
            // was given.
            if (m_rating > gameSettings.ratingsSettings.ratingReviewThreshold)
            {
                Core.Utils.MonoSingleton<RateAppManager>.Instance.GoToReviewPage();
            }
            else
            {
                LeaveFeedback();
            }

            Close();
        }
        
        public void LeaveFeedback()
        {
            Core.Utils.MonoSingleton<Core.Audio.AudioManager>.Instance.PlayOneShot(SFX_LEAVE_FEEDBACK);
            string userId = PlayerHandler.Instance.GetPlayerID();
            string version = Kanga.Server.Instance.AuthDetails.authGameEditionVersion;
            string gameName = Core.Localisation.TextManager.Get(TEXT_GAMENAME);
            // Only subject and body are escaped; the recipient is inserted as formatted.
            string email = string.Format(Core.Localisation.TextManager.Get("Feedback.EmailRecipient"), gameName);
            string subject = EscapeURL(string.Format(Core.Localisation.TextManager.Get("Feedback.EmailSubject"), gameName));
            string body = EscapeURL(string.Format(Core.Localisation.TextManager.Get("Feedback.EmailBody"), userId));
            string url = "mailto:" + email + "?subject=" + subject + "&body=" + body;
            Application.OpenURL(url);
        }

        private string EscapeURL(string url)
        {
            return WWW.EscapeURL(url).Replace("+", "%20");
        }
    }
}
