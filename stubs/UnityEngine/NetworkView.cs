// Stand-in for the Unity engine's NetworkView and [RPC] (not the real engine): RPCs go to the other program through Network's loopback connection.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Method)]
	public class RPCAttribute : Attribute { }

	public class NetworkView : Behaviour
	{
		public void RPC(string name, RPCMode mode, params object[] args)
		{
			Network.SendRpc(this, name, mode, args ?? new object[0]);
		}
	}
}
