/*
 * Runs the settings panel. On each enable it spawns a cross-promotion instance, sets the sound
 * toggle to match the current audio state and records that state. On disable it destroys the
 * spawned instance. The mail, Twitter and Facebook buttons first check reachability, then open a
 * URL and send an analytics event. Closing sends an audio event only if the state has changed
 * since the panel opened. The restore callback hides the restore text and passes an ad-free
 * purchase on to the ads manager.
 */
using System;
using Core.Utils;
using Core.Audio;
using Core.Ads;
using Core.Debugging;
using Core.Analytics;
using Core.Localisation;
using UnityEngine;
using UnityEngine.UI;
using Kanga.Market;
using KangaObjects;

public class SettingsWidget : BaseBehaviour
{
    #region Private Member Variables

    private const string ANIM_AUDIOON = "AudioOn";
    private const string ANIM_AUDIOOFF = "AudioOff";
    private const string ANIM_AUDIOON2OFF = "AudioOn2Off";
    private const string ANIM_AUDIOOFF2ON = "AudioOff2On";

    private const string CROSSPROMO_LOCATION = "settings";

    #endregion Private Member Variables

    #region Public Member Variables

    #endregion Public Member Variables

    [SerializeField]
    private Transform m_crossPromoContainer;
    [SerializeField]
    private GameObject m_crossPromoModel;

    [SerializeField]
    private UI.UIAnimator m_soundToggle;

    [SerializeField]
    private Text m_restorePurchasesButtonObject;

    private GameObject m_crossPromotionObject;

    /// <summary>
    /// Audio state recorded when the panel opens. If the player toggles twice (on, then off), the
    /// state matches again at close and no event is sent.
    /// </summary>
    private bool m_initialAudioState;

    #region Lifecycle
    protected override void OnEnable()
    {
        base.OnEnable();
        GenerateCrossPromotion();
        ConfigureSound();

        m_initialAudioState = AudioManager.Instance.AudioEnabled;

        // This is hidden on every enable, and PurchasesRestored only ever hides it as well.
        m_restorePurchasesButtonObject.gameObject.SetActive(false);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        DestroyCrossPromotion();
    }
    #endregion

    #region Public Methods
    public void OnMailPressed()
    {
        // Any reachability other than NotReachable counts as connected. When offline, the popup is
        // shown and no sound, URL or event follows.
        bool connected = Application.internetReachability != NetworkReachability.NotReachable;
        if (!connected)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            return;
        }
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, 2, 1.0f);

        CreateFeedbackEmail();
    }

    public void OnTwitterPressed()
    {
        bool connected = Application.internetReachability != NetworkReachability.NotReachable;
        if (!connected)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            return;
        }

        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, 2, 1.0f);

        OpenEllavioTwitter();
    }

    public void OnFacebookPressed()
    {
        bool connected = Application.internetReachability != NetworkReachability.NotReachable;
        if (!connected)
        {
            PopupBase.ShowPopup<PopupNoConnection>("Prefabs/PopUps/PopUpNoConnection");
            return;
        }

        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, 2, 1.0f);

        OpenEllavioFacebook();
    }

    public void OnClosePressed()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_BACK, 2, 1.0f);

        // Deactivating the GameObject runs OnDisable, which destroys the cross-promotion instance.
        this.gameObject.SetActive(false);

        if (m_initialAudioState != AudioManager.Instance.AudioEnabled)
        {
            Dispatcher.SendEvent("audio_toggled", "enabled", AudioManager.Instance.AudioEnabled);
        }
    }

    public void ConfigureSound()
    {
        m_soundToggle.PlayAnimation(AudioManager.Instance.AudioEnabled ? ANIM_AUDIOON : ANIM_AUDIOOFF);
    }

    public void OnSoundTogglePressed()
    {
        // The state is flipped first, so the branch below reads the new value. Turning audio on
        // plays the Off2On transition.
        AudioManager.Instance.SetAudioEnable(!AudioManager.Instance.AudioEnabled, true);
        if (AudioManager.Instance.AudioEnabled)
        {
            m_soundToggle.PlayAnimation(ANIM_AUDIOOFF2ON);
        }
        else
        {
            m_soundToggle.PlayAnimation(ANIM_AUDIOON2OFF);
        }
    }

    #endregion

    #region Private Methods
    private void GenerateCrossPromotion()
    {
        // Only the container is checked. A new instance is made on each enable and removed in
        // OnDisable.
        if (m_crossPromoContainer != null)
        {
            m_crossPromotionObject = Instantiate(m_crossPromoModel, m_crossPromoContainer);
            m_crossPromotionObject.GetComponent<CrossPromotionAmbient>().Init(CrossPromotionLocations.SETTINGS, CROSSPROMO_LOCATION, null);
        }
    }

    private void DestroyCrossPromotion()
    {
        if (m_crossPromotionObject != null)
        {
            Destroy(m_crossPromotionObject);
        }
    }

    private void CreateFeedbackEmail()
    {
        string playerId = PlayerHandler.Instance.GetPlayerID();
        string gameName = TextManager.Get("Generic.GameName");

        // All three parts are localised format strings. The game name fills the recipient and the
        // subject, and the player ID fills the body. Only the subject and body are URL-escaped.
        string to = string.Format(TextManager.Get("Feedback.EmailRecipient"), gameName);
        string subject = MyEscapeURL(string.Format(TextManager.Get("Feedback.EmailSubject"), gameName));
        string body = MyEscapeURL(string.Format(TextManager.Get("Feedback.EmailBody"), playerId));

        string url = "mailto:" + to + "?subject=" + subject + "&body=" + body;

        Application.OpenURL(url);
        Dispatcher.SendEvent("email_feedback_clicked");
    }

    // work around for a unity bug escaping the url
    private string MyEscapeURL(string url)
    {
        // EscapeURL encodes spaces form-style as '+'. A literal '+' in the text is already encoded
        // as %2B, so this replacement only turns spaces into %20.
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    private void OpenEllavioTwitter()
    {
        Application.OpenURL("https://twitter.com/ExampleRacingGame");
        Dispatcher.SendEvent("twitter_clicked");
    }

    private void OpenEllavioFacebook()
    {
        AudioManager.Instance.PlayOneShot(AudioClips.BUTTON_POSITIVE, 0, 1.0f);

        Application.OpenURL("https://www.facebook.com/ExampleRacingGame/");
        Dispatcher.SendEvent("facebook_clicked");
    }

    public void OnRestorePurchases()
    {
        ProductManager.Instance.RestorePurchases(PurchasesRestored);
    }

    private void PurchasesRestored(Product product, ProductManager.PurchaseResult result)
    {
        // Results other than ALREADY_OWN leave the panel unchanged.
        if (result == ProductManager.PurchaseResult.ALREADY_OWN)
        {
            m_restorePurchasesButtonObject.gameObject.SetActive(false);
            if (ProductManager.Instance.HasPurchasedNoAds())
            {
                AdsManager.Instance.OnPurchasedNoAds();
            }
        }
    }

    #endregion
}
