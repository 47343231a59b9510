// The example does Unity's part for the game's scripts: it loads the scene (the boot object and the
// widgets from their layouts), runs the engine loop and reads lines from standard input:
//   <Type> <Method> [args]   a press or a call, on the live component, singleton or static class;
//                            a callback parameter is filled with one that writes a line
//   wait <seconds>           advances engine time
//   offline / online         sets the internet reachability
// An optional argument names the folder that keeps the player's data.
using System;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

internal static class Program
{
    private const BindingFlags ANY = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;

    private static void Main(string[] args)
    {
        if (args.Length > 0)
        {
            Application.persistentDataPath = args[0];
        }
        new GameObject("Boot").AddComponent<GameBoot>();
        Transform screen = new GameObject("RaceScreen").transform;
        foreach (string widget in new[] { "SettingsWidget", "SkipLevelButton", "TapToStart", "WatchVideoTimeSensitive" })
        {
            UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Widgets/" + widget) as GameObject, screen);
        }
        WatchVideoTimeSensitive lastChance = (WatchVideoTimeSensitive)UnityEngine.Object.FindObjectOfType(typeof(WatchVideoTimeSensitive), true);
        lastChance.SetAdCallback(() => Debug.Log("RaceScreen: one last chance video done"), "OneLastChance");
        lastChance.SetAnimCallback(() => Debug.Log("RaceScreen: one last chance timed out"));
        Engine.Advance(0);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + line);
            try
            {
                Run(words);
            }
            catch (Exception e)
            {
                Console.WriteLine("! " + (e.InnerException ?? e).Message);
            }
        }
    }

    private static void Run(string[] words)
    {
        switch (words[0])
        {
            case "wait":
                Engine.Advance(double.Parse(words[1], CultureInfo.InvariantCulture));
                return;
            case "offline":
                Application.internetReachability = NetworkReachability.NotReachable;
                return;
            case "online":
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                return;
        }
        Type type = typeof(GameBoot).Assembly.GetTypes().FirstOrDefault(t => t.Name == words[0]) ?? throw new TypeLoadException("no type " + words[0]);
        string[] values = words.Skip(2).ToArray();
        object target = UnityEngine.Object.FindObjectOfType(type, true) ?? type.GetProperty("Instance", ANY)?.GetValue(null);
        MethodInfo method = Find(type, words[1], values.Length);
        if (method == null && target is Component component)
        {
            target = component.gameObject;
            method = Find(typeof(GameObject), words[1], values.Length);
        }
        if (method == null || (!method.IsStatic && target == null))
        {
            throw new MissingMethodException(method == null ? words[0] + "." + words[1] + " with " + values.Length + " arguments" : "no live " + words[0]);
        }
        int next = 0;
        object[] arguments = method.GetParameters().Select(p => typeof(Delegate).IsAssignableFrom(p.ParameterType) ? Callback(p) : Convert(values[next++], p.ParameterType)).ToArray();
        method.Invoke(method.IsStatic ? null : target, arguments);
    }

    private static MethodInfo Find(Type type, string name, int values)
    {
        return type.GetMethods(ANY).FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType)) == values);
    }

    private static object Convert(string value, Type type)
    {
        return type.IsEnum ? Enum.Parse(type, value) : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// A callback of the parameter's type that writes its name and result to the log.
    /// </summary>
    private static Delegate Callback(ParameterInfo parameter)
    {
        ParameterExpression[] inputs = parameter.ParameterType.GetMethod("Invoke").GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
        Expression text = Expression.Call(typeof(string).GetMethod("Concat", new[] { typeof(object), typeof(object) }),
            Expression.Constant("Callback " + parameter.Name + " "), inputs.Length > 0 ? Expression.Convert(inputs[0], typeof(object)) : (Expression)Expression.Constant(""));
        return Expression.Lambda(parameter.ParameterType, Expression.Call(typeof(Debug).GetMethod("Log"), text), inputs).Compile();
    }
}
