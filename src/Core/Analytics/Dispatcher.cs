/*
 * Turns each analytics event into one log line made of the event name followed by a name=value
 * pair for each parameter, in the order given. The key-value overload wraps its pair in one Param
 * and goes through the params form.
 */
using System.Linq;
using Core.Debugging;

namespace Core.Analytics
{
    /// <summary>
    /// Analytics events: each event and its parameters go to the log.
    /// </summary>
    public static class Dispatcher
    {
        public class Param
        {
            public readonly string name;
            public readonly object value;

            public Param(string name, object value)
            {
                this.name = name;
                this.value = value;
            }
        }

        public static void SendEvent(string eventName, params Param[] parameters)
        {
            // With no parameters the concatenation is empty, so the line is just "Analytics " and
            // the name. A null value prints nothing after the equals sign.
            Debugger.Log("Analytics " + eventName + string.Concat(parameters.Select(p => " " + p.name + "=" + p.value)));
        }

        public static void SendEvent(string eventName, string key, object value)
        {
            SendEvent(eventName, new Param(key, value));
        }
    }
}
