namespace Enums
{
    /// <summary>
    /// The zone a note is in as it passes its key. Default is the zone before Good is reached.
    /// </summary>
    public enum ScoreZone
    {
        Default,
        Good,
        Excellent,
        Perfect
    }
}
