/// <summary>
/// The offline notice.
/// </summary>
public class PopupNoConnection : PopupBase
{
    public void OnClosePressed()
    {
        Close();
    }
}
