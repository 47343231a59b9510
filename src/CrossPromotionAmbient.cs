/*
 * Plays a looping cross-promotion ad in place whenever its object becomes active, and hides it
 * when the device is offline or the location settings refuse it. Callers pass the location and
 * optional visual dependencies to the public Init before the first Start, which runs the
 * show-or-hide check; OnEnable repeats that check on each later activation. The CrossPromotion
 * component is fetched and initialised on the first successful show, and a button press reports a
 * click with the partner name and analytics location.
 */
using Core.Analytics;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core.Events;
using Core.Utils;

public class CrossPromotionAmbient : BaseBehaviour
{
    private CrossPromotion m_crossPromotion;
    private string m_crossPromoLocation;
    private string m_analyticsLocation;

    private bool m_started = false;

    private List<CrossPromotion.VisualDependency> m_visualDependencies;
    /// <summary>
    /// Relies on m_crossPromotion, which is set only after an ad has been shown at least once.
    /// </summary>
    public void PressedButton()
    {
        m_crossPromotion.PressedAdd();
        string partnerName = m_crossPromotion.GetCurrentAdAnalyticName();
        var analyticsParams = new List<Core.Analytics.Dispatcher.Param>();
        analyticsParams.Add(new Core.Analytics.Dispatcher.Param("name", partnerName));
        analyticsParams.Add(new Core.Analytics.Dispatcher.Param("location", m_analyticsLocation));
        Core.Analytics.Dispatcher.SendEvent("ambient_video_clicked", analyticsParams.ToArray());
    }

    /// <summary>
    /// Only stores values for the private Init to read, so this has to be called before Start runs.
    /// </summary>
    public void Init(string crossPromoLocation, string analyticsLocation, List<CrossPromotion.VisualDependency> dependencies = null)
    {
        m_analyticsLocation = analyticsLocation;
        m_crossPromoLocation = crossPromoLocation;
        m_visualDependencies = dependencies;
    }

    protected override void Start()
    {
        base.Start();
        Init();
        m_started = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Unity calls OnEnable before Start on the first activation, so this flag keeps that first
        // pass from running the check twice.
        if (m_started)
        {
            Init();
        }
    }

    private void Init()
    {
        bool shown = false;
        bool gotInternet = Application.internetReachability != NetworkReachability.NotReachable;

        if (gotInternet)
        {
            Kanga.CrossPromotionLocation settings = Core.Utils.MonoSingleton<Kanga.CrossPromotionManager>.Instance.GetLocationSettings(m_crossPromoLocation);
            // All four must pass: settings exist for the location, and the general, boots-between
            // and time-before checks allow it.
            if (settings != null && settings.CanShow() && settings.CanShow_BootsBetween() && settings.CanShow_TimeBefore())
            {
                if (m_crossPromotion == null)
                {
                    m_crossPromotion = GetComponent<CrossPromotion>();
                    m_crossPromotion.Initialize(m_crossPromoLocation, m_visualDependencies);
                    
                    m_crossPromotion.PlayAd(null, null, true);
                    // The dependencies go to Initialize on this first show only; later shows call
                    // PlayAd alone.
                    m_visualDependencies = null;
                }
                else
                {
                    m_crossPromotion.PlayAd(null, null, true);
                }
                shown = true;
            }
        }

        if (!shown)
        {
            // Only Initialize sets m_crossPromotion, so a later enable still initialises it.
            CrossPromotion crossPromotion = m_crossPromotion;
            if (crossPromotion == null)
            {
                crossPromotion = GetComponent<CrossPromotion>();
            }
            crossPromotion.Hide();
        }
    }
}
