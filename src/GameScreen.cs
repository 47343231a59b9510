using Core.Debugging;

/// <summary>
/// The race screen's analytics state.
/// </summary>
public static class GameScreen
{
    private static bool s_analyticsSkipLevelUsed;

    public static void SetAnalyticsSkipLevelUsed(bool used)
    {
        s_analyticsSkipLevelUsed = used;
        Debugger.Log("Analytics flag skip_level_used = " + used);
    }
}
