// Stand-in for the Game Center plug-in's GameCenterBinding (not the real plug-in): a local sign-in service that keeps achievements and scores for the run.
using System;
using System.Collections.Generic;

public enum GameCenterLeaderboardTimeScope { Today, Week, AllTime }

public static class GameCenterBinding
{
	internal static bool authenticated;
	internal static readonly SortedDictionary<string, float> achievements = new SortedDictionary<string, float>(StringComparer.Ordinal);
	internal static readonly SortedDictionary<string, long> scores = new SortedDictionary<string, long>(StringComparer.Ordinal);

	// The local player always signs in.
	public static void authenticateLocalPlayer()
	{
		authenticated = true;
		GameCenterManager.OnPlayerAuthenticated();
	}

	public static bool isGameCenterAvailable() { return true; }

	public static bool isPlayerAuthenticated() { return authenticated; }

	public static void showAchievements()
	{
		Console.WriteLine("Game Center achievements (" + achievements.Count + "):");
		foreach (var a in achievements)
			Console.WriteLine("  " + a.Key + " " + a.Value + "%" + (a.Value >= 100f ? " completed" : ""));
	}

	// Every score is from this run, so all time scopes show the same.
	public static void showLeaderboardWithTimeScope(GameCenterLeaderboardTimeScope timeScope)
	{
		Console.WriteLine("Game Center leaderboards, " + timeScope + " (" + scores.Count + "):");
		foreach (var s in scores)
			Console.WriteLine("  " + s.Key + " " + s.Value);
	}

	public static void getAchievements()
	{
		var list = new List<GameCenterAchievement>();
		foreach (var a in achievements)
			list.Add(new GameCenterAchievement { identifier = a.Key, percentComplete = a.Value, completed = a.Value >= 100f });
		GameCenterManager.OnAchievementsLoaded(list);
	}

	// Keeps the highest percent reported for the achievement.
	public static void reportAchievement(string identifier, float percentComplete)
	{
		float old;
		if (!achievements.TryGetValue(identifier, out old) || percentComplete > old)
			achievements[identifier] = percentComplete;
	}

	// Keeps the best score per leaderboard.
	public static void reportScore(long score, string leaderboardId)
	{
		long old;
		if (!scores.TryGetValue(leaderboardId, out old) || score > old)
			scores[leaderboardId] = score;
	}
}
