/*
 * Runs a two-peer session on Unity's legacy Network API and shows its state on two SpriteText
 * labels. CreateServer opens a server that accepts one connection, ConnectToServer starts a client
 * connection and saves the address in PlayerPrefs, and the Unity network callbacks update the
 * PlayerActive flag and the labels. Scene changes during a session go through a buffered RPC,
 * which pauses sending and message processing until OnLevelWasLoaded resumes them. Losing the
 * other peer outside the main menu sends the player back through the level selector scene.
 */
using UnityEngine;

public class Multiplayer : MonoBehaviour
{
	
    public SpriteText MultiplayerLabel;
    public SpriteText AdditionalMultiplayerLabel;

    #region Singleton
	private static Multiplayer instance=null;
 	public static Multiplayer Instance
    {
        get { return instance; }
    }
    /// <summary>
    /// The first instance to call this becomes Instance and is marked initialized; later instances
    /// return early and leave Instance as it was.
    /// </summary>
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
    
    /// <summary>
    /// Fallback for getStoredIP when nothing is stored yet; used with remotePort by
    /// ConnectToServer.
    /// </summary>
    public string remoteIP = "192.168.0.1";
    public int remotePort = 25000;
    private bool useNAT = false;
    /// <summary>
    /// Port the server listens on. It equals the default remotePort, so a client with default
    /// settings reaches a server with default settings.
    /// </summary>
    private int listenPort = 25000;
    public bool RemoteIsServer;
    public bool ClientReady;
    public bool ServerReady;
    public bool PlayerActive;
    private bool initialized;
    /// <summary>
    /// Shared buffer and loop index for getPlayerPing; they are rebuilt on every call.
    /// </summary>
    private string ppv;
    private int i;
    
    /// <summary>
    /// PlayerPrefs key under which ConnectToServer saves the address and getStoredIP reads it.
    /// </summary>
    private string storedRemoteIP = "StoredRemoteIP";
    
    /// <summary>
    /// Build index of the main menu scene, compared with Application.loadedLevel to decide whether
    /// to update labels or leave the scene.
    /// </summary>
    private int mainMenuIndex=1;
    
    private string notConnected = "Not connected";
    private string connecting = "Connecting...";
    private string serverCreated = "Server created: ";
    private string connectedTo = "Connected to: ";
    private string couldNotConnect = "Could not connect to server";
    private string playerConnectedPing = "Player connected - ping ";
    private string playerDisconnected = "Player disconnected...";
    private string disconnected = "Disconnected";
    private string ms = " ms";

	// Use this for initialization
	void Start () 
    {
        Initialize();
	}
	
	#region Functions
    /// <summary>
    /// Picks the label text from the current peer type. When disconnected it writes "Not connected"
    /// only into an empty label, so a message already shown, such as a failed connection or a
    /// disconnect, stays visible.
    /// </summary>
    public void MultiplayerLabelText()
    {
        if(Network.peerType == NetworkPeerType.Disconnected)
        {
            if(string.IsNullOrEmpty(MultiplayerLabel.Text))
            {
                MultiplayerLabel.Text = notConnected;   
            }
        }
        else if(Network.peerType == NetworkPeerType.Connecting)
        {
            MultiplayerLabel.Text = connecting;
        }
        
        else if (isServer())
        {
            // A server shows its own address; once a player is active, the second label lists the
            // ping of each connection.
            MultiplayerLabel.Text = serverCreated + UserIP();
            if(PlayerActive)
            {
                AdditionalMultiplayerLabel.Text = getPlayerPing();
                MultiplayerLabel.Text = MultiplayerLabel.Text; 
            }
        }  
        else
        {
            // A client shows the address it dialled, not the address it was actually given.
            MultiplayerLabel.Text = connectedTo + remoteIP; 
        }
    }
    
    /// <summary>
    /// During a session the load goes out as an RPC so every peer changes scene together; without a
    /// session the scene loads only locally.
    /// </summary>
    public void StartLevelSelector(int level)
    {
        if (Network.peerType != NetworkPeerType.Disconnected)
        {
            NetworkLoadLevel(level);
        }
        else
        {
            Application.LoadLevel(level);
        }
    }
    
    public bool CreateServer()
    {
        if(isServer())
        {
            return true;
        }
        useNAT = !Network.HavePublicAddress();
        useNAT = false;
        // A limit of one connection keeps the session to exactly two peers. The result is read
        // back from Network.isServer right after the call.
        Network.InitializeServer(1, listenPort, useNAT);
        if(Network.isServer)
        {
           return true;
        }
        return false;
    }
    
    /// <summary>
    /// Returns true once the connect attempt has started without throwing; a refused connection
    /// shows up later through OnFailedToConnect. The address is saved only on this path.
    /// </summary>
    public bool ConnectToServer()
    {
        try
        {
            MultiplayerLabel.Text = connecting;
            Network.Connect(remoteIP, remotePort);
        }
        catch
        {
            MultiplayerLabel.Text = couldNotConnect;
            
            return false;
        }
        
        PlayerPrefs.SetString(storedRemoteIP, remoteIP);
        
        return true;
    }
    
    /// <summary>
    /// An empty stored value counts as "nothing stored" and falls back to remoteIP.
    /// </summary>
    public string getStoredIP()
    {
        string returnStoredIP = PlayerPrefs.GetString(storedRemoteIP);
        if(string.IsNullOrEmpty(returnStoredIP))
        {
            returnStoredIP = remoteIP;   
        }
        return returnStoredIP;
    }
    
    /// <summary>
    /// On the main menu the labels are cleared; on any other scene the player is sent back through
    /// MainMenuEscape after the disconnect. The 200 is the timeout passed to Network.Disconnect.
    /// </summary>
    public void Disconnect()
    {
        if(Application.loadedLevel == mainMenuIndex)
        {
            AdditionalMultiplayerLabel.Text= MultiplayerLabel.Text = string.Empty;   
        }
        Network.Disconnect(200);
        SetPlayerActive(false);
        if(Application.loadedLevel != mainMenuIndex)
        {
            MainMenuEscape();   
        }

    }
    
    /// <summary>
    /// Also true while a connection is still in the Connecting state.
    /// </summary>
    public bool isConnection()
    {
        if(Network.peerType == NetworkPeerType.Disconnected)
        {
            return false;
        }
        return true;   
    }
    
    /// <summary>
    /// Besides answering, this refreshes RemoteIsServer on every call, so that flag is only as
    /// current as the last call here.
    /// </summary>
    public bool isServer()
    {
        if(Network.peerType == NetworkPeerType.Server)
        {
            RemoteIsServer = true;
            return true;
        }
        RemoteIsServer = false;
        return false;
    }
    
    public string UserIP()
    {
        return Network.player.ipAddress;
    }
    
    public string OnFailedToConnect(NetworkConnectionError error)
    {
        MultiplayerLabel.Text = couldNotConnect;
        return couldNotConnect + error;   
    }
    
    /// <summary>
    /// One entry per connection. A ping of 45 gives "Player connected - ping 45 ms", and with two
    /// connections the entries are joined with no separator.
    /// </summary>
    public string getPlayerPing()
    {
        ppv = string.Empty;
        for(i=0;i<Network.connections.Length;i++)
        {
            ppv+=playerConnectedPing + Network.GetLastPing(Network.connections[i]) + ms;
        }
        return ppv;
    }
    
    #region RPCFunctions
    	    /// <summary>
    	    /// Receivers update their own play/pause button state through GameGUI; the sender does
    	    /// nothing locally.
    	    /// </summary>
    	    public void NetworkPlayPauseButton()
    {
        networkView.RPC("networkplaypausebutton", RPCMode.Others, new object[]{});
    }
    
    [RPC]
    private void networkplaypausebutton()
    {
        GameGUI.Instance.PlayPauseButtonRemoteState();
        GameGUI.Instance.PlayPauseButtonActionInit();
    }
    
	public void NetworkLoadLevel(int level)
	{
		// AllBuffered runs LoadLevel on the sender and on current peers, and replays it to peers
		// that connect later.
		networkView.RPC("LoadLevel",RPCMode.AllBuffered,level );		
	}

	[RPC]
	private void LoadLevel(int level) 
	{
		    // Sending and message processing are paused until the load, which happens at the end
		    // of the frame, so RPCs arriving meanwhile are not handled against the outgoing scene.
		    // The new scene's OnLevelWasLoaded resumes both.
		    Network.SetSendingEnabled (0, false);
			Network.isMessageQueueRunning = false;
			Application.LoadLevel (level);
	}	

	/// <summary>
	/// Undoes the pause set in LoadLevel for group 0; without it the peer would neither send nor
	/// process network messages after the scene change.
	/// </summary>
	void OnLevelWasLoaded(int level)
	{
			Network.isMessageQueueRunning = true;
			Network.SetSendingEnabled (0, true);
	}
	
	public void initSetReady()
	{
		networkView.RPC("setReady", RPCMode.Others);
	}
	
	/// <summary>
	/// The receiver sets the flag for its own role. When the client calls initSetReady, the server
	/// receives it and sets ServerReady; when the server calls it, the client sets ClientReady.
	/// </summary>
	[RPC]
	void setReady()
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			ServerReady = true;
		}
		else
		{
			ClientReady = true;
		}
	}
	
	[RPC]
	void SetStatusReady(bool status)
	{
		if(Network.peerType == NetworkPeerType.Server)
		{
			ServerReady = status;
		}
		else
		{
			ClientReady = status;
		}
	}
	
	/// <summary>
	/// Server-side handling of a lost player: its buffered RPCs and network objects are removed,
	/// the session is closed, and CreateServer reopens listening so another player can join.
	/// </summary>
	void OnPlayerDisconnected(NetworkPlayer player)
	{
		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
		Disconnect();
		if(Application.loadedLevel!=mainMenuIndex)
		{
			MainMenuEscape();
		}
		CreateServer();
		
		if(Application.loadedLevel==mainMenuIndex)
		{
			if(isServer())
			{
				AdditionalMultiplayerLabel.Text = playerDisconnected;
			}
			else
			{
				AdditionalMultiplayerLabel.Text = string.Empty;
			}
		}
	
		SetPlayerActive(false);
	}
	/// <summary>
	/// Stores the menu index under "SceneToLoad", the same key setclientsceneloader writes, and
	/// then loads the level selector scene.
	/// </summary>
	public void MainMenuEscape()
	{
		PlayerPrefs.SetInt("SceneToLoad",mainMenuIndex);
			Application.LoadLevel((int)Enums.Index.LevelSelector);
	}

	/// <summary>
	/// Client-side counterpart of OnPlayerDisconnected: the label is updated on the main menu, and
	/// on any other scene the player is sent back.
	/// </summary>
	void OnDisconnectedFromServer(NetworkDisconnection info) 
	{
       if(Application.loadedLevel == mainMenuIndex)
		{
			MultiplayerLabel.Text = disconnected;
		}
		if(Application.loadedLevel!=mainMenuIndex)
		{
			MainMenuEscape();
		}
        
	}

	/// <summary>
	/// Sets PlayerActive on the server, which makes MultiplayerLabelText start showing the ping.
	/// </summary>
	void OnPlayerConnected()
	{
		SetPlayerActive(true);
	}
	
	public void SetPlayerActive(bool status)
	{
		PlayerActive = status;
	}
	
	[RPC]
	void updatePlayerStatus(bool status)
	{
		PlayerActive = status;
	}
	
	public void SceneSynchroStart()
	{
		networkView.RPC("scenesynchrostart", RPCMode.Others);
	}

	[RPC]
	void scenesynchrostart()
	{
	}

	public void SceneSynchroStartServer()
	{
		networkView.RPC("scenesynchrostartserver", RPCMode.Others);
	}
	
	[RPC]
	void scenesynchrostartserver()
	{
	}
	
	/// <summary>
	/// The level index goes only to other peers, which store it under "SceneToLoad"; the local
	/// value is left unchanged.
	/// </summary>
	public void SetClientSceneLoader(int level)
	{
		Debug.Log("SetClient: " + level);
		networkView.RPC("setclientsceneloader", RPCMode.Others, level);
	}

	[RPC]
	public void setclientsceneloader(int level)
	{
		PlayerPrefs.SetInt("SceneToLoad",level);
	}
	#endregion

	#endregion


}
