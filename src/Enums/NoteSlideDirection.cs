namespace Enums
{
    /// <summary>
    /// The chart gives the side as 0 or 1: Left slides toward key 0, Right toward the last key.
    /// </summary>
    public enum NoteSlideDirection
    {
        Left,
        Right
    }
}
