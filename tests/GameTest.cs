using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh launch of the game in its own data folder, and reads the log.
/// </summary>
public abstract class GameTest : IDisposable
{
    private readonly string m_data = Directory.CreateTempSubdirectory().FullName;
    protected readonly List<string> m_log = new List<string>();

    protected GameTest()
    {
        Application.logMessageReceived += OnLog;
        Launch();
    }

    private void OnLog(string message, string stackTrace, LogType type) => m_log.Add(message);

    /// <summary>
    /// Quits and starts the game again: a new scene and new statics, the same saved data.
    /// </summary>
    protected void Launch()
    {
        Engine.Reset();
        foreach (Type type in typeof(GameBoot).Assembly.GetTypes().Where(t => t.Namespace != "UnityEngine" && !t.Name.Contains('<') && !t.ContainsGenericParameters))
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsLiteral && !f.IsInitOnly))
            {
                field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
            }
        }
        Application.persistentDataPath = m_data;
        Application.platform = RuntimePlatform.LinuxPlayer;
        Application.version = "1.0";
        Online(true);
        m_log.Clear();
    }

    protected static void Online(bool online) => Application.internetReachability = online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

    protected static void Wait(double seconds) => Engine.Advance(seconds);

    /// <summary>Starts the game as its scene does, and runs the first frames.</summary>
    protected static void Boot()
    {
        new GameObject("Boot").AddComponent<GameBoot>();
        Wait(0.3);
    }

    protected static T Widget<T>(string layout) => UnityEngine.Object.Instantiate(Resources.Load("Prefabs/" + layout) as GameObject, null).GetComponent<T>();

    protected static T Find<T>() where T : UnityEngine.Object => (T)UnityEngine.Object.FindObjectOfType(typeof(T), true);

    protected int Count(string text) => m_log.Count(l => l.Contains(text));

    protected bool Logged(string text) => Count(text) > 0;

    public void Dispose()
    {
        Engine.Reset();
        Application.logMessageReceived -= OnLog;
        Directory.Delete(m_data, true);
    }
}
