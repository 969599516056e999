using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the example does, on a fresh engine and a new temporary PlayerPrefs file,
// and drives it with the example's own commands (unpaced: frames are stepped, not waited for).
static class Game
{
    public static void Start(bool demo = false, bool developer = false)
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS", Path.GetTempFileName());
        Network.Reset();
        Host.Reset();
        GameCenterManager.Reset();
        SceneLoader.isDeveloper = developer;
        Host.ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        Commands.Paced = false;
        Commands.Quit = false;
        Scenes.Register(demo);
        Host.Boot(Scenes.Splash);
    }

    public static void Run(params string[] commands)
    {
        foreach (var c in commands) Commands.Run(c);
    }

    public static void Wait(float seconds) => Commands.Run("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

    public static T Find<T>() where T : Component => (T)UnityEngine.Object.FindSceneObjectsOfType(typeof(T)).FirstOrDefault();
}
