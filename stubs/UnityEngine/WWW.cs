// Stand-in for the Unity engine's WWW (not the real engine): a plain HTTP GET on a background thread; .NET's HttpClient follows env http_proxy.
using System;
using System.Net.Http;
using System.Threading;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		volatile bool done;
		string body = "", failure;

		public WWW(string url)
		{
			new Thread(() =>
			{
				try
				{
					using (var response = client.Send(new HttpRequestMessage(HttpMethod.Get, url)))
					{
						body = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
						if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
					}
				}
				catch (Exception e) { failure = e.Message; }
				done = true;
			}) { IsBackground = true }.Start();
		}

		public bool isDone { get { return done; } }
		public string text { get { return done ? body : ""; } }
		public string error { get { return done ? failure : null; } }
	}
}
