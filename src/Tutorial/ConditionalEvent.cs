namespace Tutorial
{
    /// <summary>
    /// A trigger event's condition: the event goes on once it returns true.
    /// </summary>
    public delegate bool ConditionalEvent();
}
