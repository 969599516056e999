namespace Enums
{
    /// <summary>
    /// PlayerPrefs "Difficulty" stores Easy to Chopin as 0 to 3. Default names no stored choice.
    /// </summary>
    public enum Difficulty
    {
        Easy,
        Normal,
        Hard,
        Chopin,
        Default
    }
}
