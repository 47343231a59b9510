using Core.Debugging;
using Core.Utils;
using UI;
using UnityEngine;

/// <summary>
/// A popup built from its layout under the screen canvas; Close removes it.
/// </summary>
public class PopupBase : BaseBehaviour
{
    public static T ShowPopup<T>(string path) where T : PopupBase
    {
        Debugger.Log("ShowPopup " + path);
        GameObject popup = Instantiate(Resources.Load(path) as GameObject, ScreenManager.Instance.GetCanvas().transform);
        return popup.GetComponent<T>();
    }

    protected virtual void Close()
    {
        Debugger.Log("ClosePopup " + name);
        Destroy(gameObject);
    }
}
