/*
 * Fetches per-car token prices from the server, caches them by car name, and sends buy and sell
 * requests that quote the cached data. Initialize must run after Awake: it takes the hub and
 * requests /carinfo, retrying after a delay until a request succeeds. BuildTokenData turns the
 * stored server hashtable into the lookup table, keeps the check hash that Refresh sends back, and
 * keeps the earliest entry expiry time. Update watches that time, rebuilds the table and
 * broadcasts "CarTokensUpdated". Buy and sell requests send the version hash and set ID of the
 * car's cached entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarTokenManager : MonoBehaviour 
{
	public static CarTokenManager Instance { get; private set; }

	/// <summary>
	/// Delay handed to EB.Coroutines.SetTimeout before a failed /carinfo request is tried again.
	/// </summary>
	private const int RetryTime = 5000;

	private EB.Sparx.Hub hub;

	private System.Collections.Hashtable _serverData;
	private Dictionary<string, TokenInfo> _carTokenData;
	private bool _gotTokenInfo = false;			// have we succesfully obtained the data from the server
	
	private string _checkHash = string.Empty;	// used to check whether the data has changed
	/// <summary>
	/// Stays -1 when no entry carries a timestamp, and Update ignores values that are not positive.
	/// </summary>
	private int _expiryTime = -1;				// earliest time any token info on the sale will expire

	public class TokenInfo
	{
		public readonly string versionID;
		public readonly string setID;
		public readonly int buyPrice;
		public readonly int sellValue;
		public readonly int onSalePrice;			// -1 if not on sale
		public readonly int saleExpiryTime;			// time sale expires, -1 for never

		public int saleTimeRemaining
		{
			get
			{
				int remain = saleExpiryTime - EB.Time.Now;
				// For example, with expiry 1000 and now 940 this gives 60; at now 1000 or later,
				// or when saleExpiryTime is -1, it gives -1.
				return remain > 0 ? remain : -1;
			}
		}

		public TokenInfo(string version, string set, int buy, int sell, int onSale, int saleTime)
		{
			versionID = version;
			setID = set;
			buyPrice = buy;
			sellValue = sell;
			onSalePrice = onSale;
			saleExpiryTime = saleTime;
		}

		/// <summary>
		/// Returned for cars missing from the table, so BuyCar and SellCar then send an empty hash
		/// and an empty set ID.
		/// </summary>
		public static TokenInfo Empty = new TokenInfo(string.Empty, string.Empty, -1, -1, -1, -1);
	}
	
	public bool GotTokenInfo { get { return _gotTokenInfo; } }

	void Awake ()
	{
		Instance = this;
		
		_carTokenData = new Dictionary<string, TokenInfo>();
	}

	void Update ()
	{
		// rebuild cached TokenInfo if any sales have expired
		if(_expiryTime > 0 && EB.Time.Now > _expiryTime)
		{
			BuildTokenData();

			ScreenManager.Instance.BroadcastMessage("CarTokensUpdated", SendMessageOptions.DontRequireReceiver);
		}
	}

	public void Initialize()
	{
		hub = EB.Sparx.Hub.Instance;

		GetCars();
	}

	public TokenInfo GetCarTokenInfo(string carName)
	{
		TokenInfo info = null;
		return _carTokenData.TryGetValue(carName, out info) ? info : TokenInfo.Empty;
	}

	public void Refresh(EB.Action<bool> cb)
	{
		EB.Sparx.Hub hub = EB.Sparx.Hub.Instance;

		EB.Sparx.Request request = hub.ApiEndPoint.Get("/carinfo/check");
		request.AddData("hash", _checkHash);

		hub.ApiEndPoint.Service(request, (EB.Sparx.Response response) =>
		{
			if(response.sucessful)
			{
				string serverFullHash = EB.Dot.String("check", response.hashtable, null);

				// A missing "check" keeps the existing table and hash, and cb still gets true;
				// Refresh never changes GotTokenInfo.
				if(serverFullHash != null)	// data has changed
				{
					_serverData = response.hashtable;
				
					BuildTokenData();
				}

				cb(true);
			}
			else
			{
				cb(false);
			}
		});
	}

	public void BuyCar(string carName, EB.Action<string,string> cb)
	{
		TokenInfo info = GetCarTokenInfo(carName);

		EB.Sparx.Hub sparxHub = EB.Sparx.Hub.Instance;

		EB.Sparx.Request request = sparxHub.ApiEndPoint.Post("/cars/buyCarWithTokens2");
		// The server gets the trimmed name, while the cache lookup above uses the full name.
		string shortName = CarDB.TrimCarNamePrefix(carName);
		request.AddData("carName", (object)shortName);
		request.AddData("hash", info.versionID);
		request.AddData("set", info.setID);
		
		sparxHub.ApiEndPoint.Service(request, (EB.Sparx.Response response) =>
		{
			if(response.sucessful)
			{	
				EB.Sparx.Hub.Instance.InventoryManager.Sync();
				string carId = EB.Dot.String("_id", response.hashtable, string.Empty);
				
				cb(null, carId);
			}
			else
			{
				cb(response.localizedError, null);
			}
		});
	}

	public void SellCar(CarManager.CarRecord carRecord, EB.Action<string> cb)
	{
		EB.Sparx.Hub sparxHub = EB.Sparx.Hub.Instance;

		// prestiging
		TokenInfo info = GetCarTokenInfo(carRecord.recipe.Name);
		// A prestige car's entry replaces the recipe's own entry for the hash and set sent.
		if (!string.IsNullOrEmpty(carRecord.recipe.PrestigeCar))
			info = GetCarTokenInfo(carRecord.recipe.PrestigeCar);
		
		EB.Sparx.Request request = sparxHub.ApiEndPoint.Post("/cars/sellCarForTokens");
		request.AddData("carId", (object)carRecord.carId);
		request.AddData("carClass", (object)carRecord.recipe.CarClass);
		request.AddData("hash", info.versionID);
		request.AddData("set", info.setID);
	
		sparxHub.ApiEndPoint.Service(request, (EB.Sparx.Response response) =>
		{
			if(response.sucessful)
			{				
				cb(null);
			}
			else
			{
				cb(response.localizedError);
			}
		});
	}

	private void GetCars()
	{
		EB.Debug.Log("GachaManager > GetTables > Do request ...");
		
		EB.Sparx.Request request = hub.ApiEndPoint.Get("/carinfo");
		hub.ApiEndPoint.Service(request, EB.SafeAction.Wrap<EB.Sparx.Response>(this, (EB.Sparx.Response response) =>
		{
			if(response.sucessful)
			{
				_serverData = response.hashtable;
				// Becomes true only when at least one item was added to the table.
				_gotTokenInfo = BuildTokenData();	
			}
			else
			{
				EB.Debug.LogError("Error: /carinfo/getCars '{0}'", response.error.ToString());
				
				// Retries have no limit; each failure schedules another GetCars.
				EB.Coroutines.SetTimeout(EB.SafeAction.Wrap(this, () => { GetCars(); }), RetryTime);
			}
		}));
	}

	private bool BuildTokenData()
	{
		bool gotTokenInfo = false;

		// Clearing first means that a null _serverData leaves an empty table and makes the method
		// return false.
		_carTokenData.Clear();
		_expiryTime = -1;
		
		if(_serverData != null)
		{
			// One shared default list for the sets and items lookups; it is only iterated, never
			// filled.
			ArrayList emptyArray = new ArrayList();

			ArrayList sets = EB.Dot.Array("sets", _serverData, emptyArray);
			string versionID = EB.Dot.String("hash", _serverData, string.Empty);
	
			_checkHash = EB.Dot.String("check", _serverData, string.Empty);

			int serverTime = EB.Time.Now;

			foreach(object set in sets)
			{
				string setID = EB.Dot.String("_id", set, string.Empty);

				ArrayList items = EB.Dot.Array("items", set, emptyArray);

				foreach(object item in items)
				{
					string carID = EB.Dot.String("name", item, string.Empty);
					if(string.IsNullOrEmpty(carID))
						continue;

					int timestamp		= EB.Dot.Integer("ts",  item, -1);
					// For example, ts 500 at server time 600 is skipped, while ts -1 or 0 is kept
					// and never expires.
					if(timestamp > 0 && timestamp < serverTime)
						continue;						// entry has expired

					string carName = "car_attribute_" + carID;

					if(_carTokenData.ContainsKey(carName))	// Key already used, player only gets one copy at ID, using first
						continue;						

					// Keeps the smallest timestamp seen so far: timestamps 900, -1, 800 give 900,
					// then 900, then 800.
					if(_expiryTime == -1 || timestamp < _expiryTime)
					{
						if(timestamp != -1)
							_expiryTime = timestamp;
					}

					int buyPrice		= EB.Dot.Integer("buy", item, -1);
					int sellValue		= EB.Dot.Integer("sell", item, -1);
					int onSaleValue		= EB.Dot.Integer("sale", item, -1);
	
					TokenInfo meta = new TokenInfo(versionID, setID, buyPrice, sellValue, onSaleValue, timestamp);
					
					_carTokenData[carName] = meta;

					gotTokenInfo = true;
				}
			}
		}

		return gotTokenInfo;
	}
}
