/*
 * Keeps a message count in step with the server: it fetches the count over the API on connect and
 * on a "sync" push, takes pushed counts directly, and broadcasts a change to listeners on the
 * screen manager each time the count is set.
 */
using System.Collections;
using EB.Sparx;
using UnityEngine;

public class MessengerManager : EB.Sparx.SubSystem
{
	public MessengerManager()
	{
	}
	
	public int Count { get; set; }

	public override void Async(string message, object payload)
	{
		switch(message.ToLower())
		{
			case "count":
				// Throws on a payload that is not an integer string.
				Count = int.Parse(payload.ToString());
				NotifyChanged();
				break;
				
			case "sync":
				FetchCounts();
				break;
		}
	}

	public override void Initialize(Config config)
	{
	}
	
	public override void Connect()
	{
		State = SubSystemState.Connected;
        Count = 0;
		
		FetchCounts();
	}
	
	public void LoadMotd(EB.Action<Hashtable> callback)
	{
		EndPoint endpoint = Hub.ApiEndPoint;
		Request request = endpoint.Get("/messenger/motd");
		endpoint.Service(request,
			delegate(Response res)
			{
				if(res.sucessful)
				{
					// The callback runs only on success; on failure it is never invoked.
					callback(res.hashtable);
				}
			}
		);
	}
	
	public override void Disconnect(bool isLogout)
	{
        Count = 0;
	}
	
	public void FetchCounts()
	{
		EndPoint endpoint = Hub.ApiEndPoint;
		Request request = endpoint.Get("/messenger/count");
		endpoint.Service(request,
			delegate(Response res)
			{
				if(res.sucessful)
				{
					Count = (int)res.number;
					NotifyChanged();
				}
			}
		);
	}
	
	private void NotifyChanged()
	{
	    ScreenManager.Instance.BroadcastMessage("OnMessageCountChanged", SendMessageOptions.DontRequireReceiver);
	}
}
