using Core.Utils;
using UnityEngine;

namespace UI
{
    public enum ScreenID
    {
        START_SCREEN,
        CHALLENGES_SCREEN
    }

    /// <summary>
    /// Holds the canvas that popups and banners are shown under.
    /// </summary>
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        private GameObject m_canvas;

        public GameObject GetCanvas()
        {
            if (m_canvas == null)
            {
                m_canvas = new GameObject("Canvas");
                m_canvas.transform.SetParent(transform);
            }
            return m_canvas;
        }
    }
}
