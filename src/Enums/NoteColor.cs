namespace Enums
{
    /// <summary>
    /// White notes fall on the even paths, black notes on the odd ones.
    /// </summary>
    public enum NoteColor
    {
        White,
        Black
    }
}
