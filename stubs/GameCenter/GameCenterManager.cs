// Stand-in for the Game Center plug-in's GameCenterManager (not the real plug-in): the events that tell scripts what the service did.
using System;
using System.Collections.Generic;

public static class GameCenterManager
{
	public static event Action playerAuthenticated;
	public static event Action<string> playerFailedToAuthenticate;
	public static event Action playerLoggedOut;
	public static event Action<List<GameCenterAchievement>> achievementsLoaded;

	// Host-facing, for tests: forgets the kept achievements and scores and signs out quietly, and drops the joined handlers.
	public static void Reset()
	{
		GameCenterBinding.achievements.Clear();
		GameCenterBinding.scores.Clear();
		GameCenterBinding.authenticated = false;
		playerAuthenticated = null;
		playerFailedToAuthenticate = null;
		playerLoggedOut = null;
		achievementsLoaded = null;
	}

	internal static void OnPlayerAuthenticated() { playerAuthenticated?.Invoke(); }
	internal static void OnAchievementsLoaded(List<GameCenterAchievement> list) { achievementsLoaded?.Invoke(list); }
}
