namespace Core.Utils
{
    /// <summary>
    /// How MenuObserver compares a trigger's value with an interest's threshold.
    /// </summary>
    public enum Operator
    {
        GREATER
    }
}
