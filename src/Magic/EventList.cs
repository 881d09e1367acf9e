namespace Magic
{
    /// <summary>
    /// Event ids for EventManager, passed as (int).
    /// </summary>
    public enum EventList
    {
        ALL_SCENE_LOADED
    }
}
