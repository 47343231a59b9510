using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// One live instance of T. Instance finds it, or makes a GameObject holding it; Awake records it
    /// and calls Init once.
    /// </summary>
    public abstract class MonoSingleton<T> : BaseBehaviour where T : MonoSingleton<T>
    {
        private static T s_instance;

        private bool m_initialised;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = FindObjectOfType<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_instance;
            }
        }

        protected override void Awake()
        {
            base.Awake();
            if (s_instance == null)
            {
                s_instance = (T)this;
            }
            if (!m_initialised)
            {
                m_initialised = true;
                Init();
            }
        }

        protected virtual void Init()
        {
        }
    }
}
