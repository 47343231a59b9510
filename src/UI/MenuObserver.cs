/*
 * Matches observers' interests against the latest trigger values and the current screen. Interests
 * wait in a list after RegisterInterests. RegisterInterests, FireTrigger and SetCurrentScreen each
 * update their part of the state and then re-check the whole list, so a match is found whichever
 * of these calls comes last. A matched interest leaves the list and its observer is notified with
 * the interest's data.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Debugging;
using Core.Utils;

namespace UI
{
    /// <summary>
    /// Keeps the last value of each trigger and notifies an observer's interest, once, when that
    /// value passes the interest's threshold while the interest's screen is shown.
    /// </summary>
    public class MenuObserver : MonoSingleton<MenuObserver>
    {
        public interface IDelegate
        {
            void Notify(object data);
        }

        public enum Triggers
        {
            SESSIONS_SINCE_UPDATE,
            SESSIONS_SINCE_RATING_NOT_NOW,
            TIMES_HIGHSCORE_BEATEN,
            COMPLETED_CHALLENGE
        }

        public class Interest
        {
            public ScreenID screen;
            public Triggers trigger;
            public Operator op;
            public int threshold;
            public object data;
        }

        public class Observer
        {
            public string name;
            public Interest[] interests;
            public IDelegate observerInterface;
        }

        private readonly Dictionary<Triggers, int> m_triggerValues = new Dictionary<Triggers, int>();
        private readonly List<KeyValuePair<Observer, Interest>> m_waiting = new List<KeyValuePair<Observer, Interest>>();
        /// <summary>
        /// Null until a screen is set. Comparing a null ScreenID? with a ScreenID gives false, so
        /// no interest matches before the first SetCurrentScreen.
        /// </summary>
        private ScreenID? m_currentScreen;

        public static Interest GenerateInterest(ScreenID screen, Triggers trigger, Operator op, int threshold, object data)
        {
            return new Interest { screen = screen, trigger = trigger, op = op, threshold = threshold, data = data };
        }

        public void RegisterInterests(Observer observer)
        {
            Debugger.Log("MenuObserver: " + observer.name + " registered " + observer.interests.Length + " interests");
            m_waiting.AddRange(observer.interests.Select(i => new KeyValuePair<Observer, Interest>(observer, i)));
            Check();
        }

        public void FireTrigger(Triggers trigger, int value)
        {
            Debugger.Log("MenuObserver: " + trigger + " = " + value);
            // Overwrites the earlier value, so only the latest value for each trigger is kept and
            // compared.
            m_triggerValues[trigger] = value;
            Check();
        }

        /// <summary>
        /// The game's screen flow calls this each time a screen is shown.
        /// </summary>
        public void SetCurrentScreen(ScreenID screen)
        {
            Debugger.Log("MenuObserver: screen " + screen);
            m_currentScreen = screen;
            Check();
        }

        private void Check()
        {
            // Loops over a copy because matched entries are removed from m_waiting inside the
            // loop.
            foreach (KeyValuePair<Observer, Interest> waiting in m_waiting.ToList())
            {
                Interest interest = waiting.Value;
                // The comparison is strictly greater: with a threshold of 3, a value of 3 does not
                // notify but 4 does. A trigger that was never fired has no value and matches
                // nothing.
                if (interest.screen == m_currentScreen && m_triggerValues.TryGetValue(interest.trigger, out int value) && interest.op == Operator.GREATER && value > interest.threshold)
                {
                    // Removed before Notify, so a later check does not match the same interest
                    // again.
                    m_waiting.Remove(waiting);
                    waiting.Key.observerInterface.Notify(interest.data);
                }
            }
        }
    }
}
