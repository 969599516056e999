/// <summary>
/// One leaderboard per chapter, valued as GameGUI's levelDict. GCManager appends the value to its
/// prefix to build the Game Center id.
/// </summary>
public enum LeaderboardsID
{
	France = 1,
	Jamaica = 2,
	WildWest = 3,
	NewYork = 4,
	Japan = 5,
	Moscow = 6,
	Ireland = 7,
	Warsaw = 8,
	Warsaw2 = 9
}
