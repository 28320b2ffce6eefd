namespace MMT
{
    /// <summary>
    /// Render events sent to the movie plugin.
    /// </summary>
    public enum EVENTS
    {
        ANDROID_MOVIEEVENT_RENDER
    }
}
