namespace Enums
{
    /// <summary>
    /// Build indices of scenes loaded by number. Scene 0 is the loader, which reads SceneToLoad.
    /// </summary>
    public enum Index
    {
        LevelSelector = 0
    }
}
