/*
 * Mirrors score and special-attack events to the other peer over RPC. Advantage changes move
 * GameGUI's advantagePercent up or down, but only when the result stays inside 0 to 1, and
 * SetSpecialBlocker sets SpecialBlocker on the receiving side. Each sender method only affects
 * other peers, never the local copy.
 */
using UnityEngine;

public class NetworkScoreUpdate : MonoBehaviour {
	
    #region Singleton
	private static NetworkScoreUpdate instance=null;
 	public static NetworkScoreUpdate Instance
    {
        get { return instance; }
    }
    public void Initialize()
    {
        if(initialized)
        {
            return;
        }
        if (Instance!=null)
        {
            return;
        }
        instance = this;
        if(instance != null)
        {
            initialized=true;	
        }
        
    }
    #endregion
	
	private bool initialized;
	

	public bool SpecialBlocker;

	// Use this for initialization
	void Start () 
    {
        Initialize();
	}
	
	/// <summary>
	/// When direct is true, the other peer's advantage rises; when it is false, the advantage falls
	/// by the same percent.
	/// </summary>
	public void NetworkAdvantage(float advantagePercent, bool direct)
	{
		if(direct)
		{
			networkView.RPC("networkincreaseadvantage", RPCMode.Others,advantagePercent);
		}
		else
		{
			networkView.RPC("networkdecreaseadvantage", RPCMode.Others,advantagePercent);
		}
	}
	
	[RPC]
	void networkincreaseadvantage(float Percent)
	{
		// Out-of-range changes are skipped, not clamped: with 0.95 already set, adding 0.1 would
		// give 1.05, so the value stays at 0.95.
		if(GameGUI.Instance.advantagePercent + Percent <= 1)
	  {
		GameGUI.Instance.advantagePercent +=	Percent;
	  }
		
	}
	[RPC]
	void networkdecreaseadvantage(float Percent)
	{
		// The same rule applies at the lower bound: 0.05 minus 0.1 is skipped, and the value stays
		// at 0.05.
		if(GameGUI.Instance.advantagePercent - Percent >= 0)
	  {
	    GameGUI.Instance.advantagePercent -=	Percent;
	  }
	}
	
	public void NetworkInitSpecial()
	{
		networkView.RPC("networkinitspecial", RPCMode.Others);
	}
	
	[RPC]
	void networkinitspecial()
	{

	}
	
	/// <summary>
	/// The flag changes only on the other peers; the local SpecialBlocker keeps its value.
	/// </summary>
	public void SetSpecialBlocker(bool flag)
	{
		networkView.RPC("networkspecialblocker", RPCMode.Others, flag);
	}
	
	[RPC]
	void networkspecialblocker(bool flag)
	{
		SpecialBlocker = flag;
	}		
	
	public void NetworkUpdate(int totalScore, bool server)
	{
		networkView.RPC("updatepoints", RPCMode.Others, totalScore, server);
	}
	
	public void NetworkMultiplier(int multiplier, bool server)
	{
		networkView.RPC("updatemultiplier", RPCMode.Others, multiplier, server);
	}
	

	[RPC]
	public void updatepoints(int totalscore, bool server)
	{
	}
	
	[RPC]
	public void updatemultiplier(int multiplier, bool server)
	{
	}
}
