namespace MiriNor
{
    /// <summary>
    /// Audio channels, each with its own volume and mute (kept in PlayerPrefs as "{name}_volume" and "{name}_muted").
    /// </summary>
    public enum AudioChannelType
    {
        /// <summary>
        /// Master volume and mute are kept separately in AudioManager, not as a member here.
        /// </summary>
        Effects = 0,
        Soundtrack = 1,
        Ambience = 2,
    }
}
