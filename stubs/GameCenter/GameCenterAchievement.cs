// Stand-in for the Game Center plug-in's GameCenterAchievement (not the real plug-in): one achievement's state.
public class GameCenterAchievement
{
	public string identifier;
	public float percentComplete;
	public bool completed;
}
