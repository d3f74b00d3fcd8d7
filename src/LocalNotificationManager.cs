/*
 * Keeps a list of notification records, each with a message, fire time and type, and stores them
 * through the hub's SaveLoadManager under the key "notifications". Adding and removing entries
 * logs the list through RefreshNotifications, but only when the debug flag is on, and saves
 * straight away, while Reset clears the list without saving. On load, any record that has no type,
 * an empty message or a fire time that has already passed is dropped.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using EB.Sparx;

/// <summary>
/// Local notification manager.
/// </summary>
public class LocalNotificationManager : MonoBehaviour, ISaveLoadInterface
{
	#region Public Interface
	/// <summary>
	/// Mechanism in place to support multiple notifications should we want feature added later
	/// but this is final implementation.
	/// </summary>
	public enum NotificationType
	{
		/// <summary>
		/// None marks a record with no usable type: Load uses it as the default and IsValid rejects
		/// it.
		/// </summary>
		FullEnergy,
		SaleExpiryWarning,
        None
	}
	
	/// <summary>
	/// Method to add notification
	/// </summary>
	/// <param name='localizedNotification'>
	/// Localized message string
	/// </param>
	/// <param name='newFireDate'>
	/// New fire date.
	/// </param>
	/// <param name='t'>
	/// NotificationType
	/// </param>
	public void AddNotification(string localizedNotification, DateTime newFireDate, NotificationType t)
	{		
		Notification n = new Notification();
		n.alertBody = localizedNotification;
		n.fireDate = newFireDate;
		n.notificationType = t;
		// Duplicates are allowed here; AddUniqueNotification removes entries of the same type
		// first.
		notifications.Add(n);
		
		RefreshNotifications();
		
		// save
		Save();
	}
	
	public void RemoveNotifications(NotificationType t)
	{
		// The matches are collected first and removed afterwards, so the list is not changed while
		// FindAll is searching it.
		List<Notification> notificationsToRemove = notifications.FindAll(delegate(Notification item) {
			return item.notificationType == t;
		});
		
		foreach(Notification n in notificationsToRemove)
		{
			notifications.Remove(n);
		}
		
		// Refreshing and saving happen only when something was removed.
		if(notificationsToRemove.Count > 0)
		{
			RefreshNotifications();

			// save
			Save();
		}
	}
	
	public void RemoveNotifications(string localizedNotification)
	{
		// Matching is by exact message text, so changing a message's wording means entries saved
		// with the old text are not removed.
		List<Notification> notificationsToRemove = notifications.FindAll(delegate(Notification item) {
			return item.alertBody == localizedNotification;
		});
		
		foreach(Notification n in notificationsToRemove)
		{
			notifications.Remove(n);
		}
		
		if(notificationsToRemove.Count > 0)
		{
			RefreshNotifications();

			// save
			Save();
		}
	}
	
	/// <summary>
	/// Add a new notification, removes matching notifications.
	/// </summary>
	/// <param name='localizedNotification'>
	/// Localized message string
	/// </param>
	/// <param name='newFireDate'>
	/// New fire date.
	/// </param>
	/// <param name='t'>
	/// NotificationType
	/// </param>
	public void AddUniqueNotification(string localizedNotification, DateTime newFireDate, NotificationType t)
	{
		// This keeps at most one entry of the given type, as long as that type is only added
		// through this method.
		RemoveNotifications(t);
		AddNotification(localizedNotification, newFireDate, t);
	}

	/// <summary>
	/// Resets all LocalNotification data
	/// </summary>
	public void Reset()
	{
		// The cleared list is not saved here; the stored data changes only on the next Save.
		notifications = new List<Notification>();
		RefreshNotifications();
	}
	#endregion
	
	#region MonoBehaviour and Singleton stuff
	private bool debugLocalNotifications = false;
	
	/// <summary>
	/// Unique instance of LocalNotificationManager.
	/// </summary>
	public static LocalNotificationManager Instance { get; private set; }

	/// <summary>
	/// List of notifications
	/// </summary>
	private List<Notification> notifications = new List<Notification>();
		
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake() 
	{
		LocalNotificationManager.Instance = this;
		
		// Registration makes the SaveLoadManager call Save(Id, Hashtable) and Load with this
		// instance's data under Key.
		Hub.Instance.SaveLoadManager.Register(this);
	}
	
	#endregion	
	#region Saving/Loading
	public Coroutine Save()
	{
		return Hub.Instance.SaveLoadManager.Save(this);
	}

	public IEnumerator Save(Id userId, Hashtable data)
	{
		// The layout is "entries" for the count plus one table per index, keyed "0", "1", and so
		// on, which Load reads back in the same way.
		data["entries"] 				= notifications.Count;

		for(int i=0;i<notifications.Count;i++) 
		{
			Hashtable notificationData 	= new Hashtable();
			
			notificationData["alertBody"] 		= notifications[i].alertBody;
			// ToBinary keeps both the ticks and the DateTimeKind, so FromBinary in Load restores
			// the same moment.
			notificationData["fireDate"] 		= notifications[i].fireDate.ToBinary().ToString();
			notificationData["notificationType"]= notifications[i].notificationType.ToString();

			data[i.ToString()]			= notificationData;
		}
		yield break;
	}

	public IEnumerator Load(Id userId, Hashtable data)
	{
		// A missing count gives 0 and an empty list; a missing index gives an empty table, whose
		// defaults then fail IsValid.
		int count = EB.Dot.Integer("entries",data,0);
		notifications = new List<Notification>();
		for (int i = 0; i < count; i++)
		{
			Hashtable notificationData = EB.Dot.Object (i.ToString(), data, new Hashtable ());

			Notification n = new Notification ();
			
			n.alertBody			= EB.Dot.String("alertBody", notificationData, string.Empty);
			n.fireDate			= DateTime.FromBinary(EB.Dot.Long("fireDate", notificationData, 0));
			// A stored name that is not a NotificationType member makes Enum.Parse throw.
			n.notificationType 	= (NotificationType)Enum.Parse(typeof(NotificationType),EB.Dot.String("notificationType", notificationData, NotificationType.None.ToString()));

			if (n.IsValid()) 
			{
				notifications.Add (n);
			}
		}
		RefreshNotifications();
		yield break;
	}
	
	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}

	public string Key { get { return "notifications"; } }
	public bool PostLoadSaveRequired { get { return false; } }
	#endregion	
	#region Notification Management Code
	
	private void RefreshNotifications()
	{
		if(debugLocalNotifications)
		{
			string m = string.Format("LocalNotificationManager > RefreshNotifications > There are {0} notifications.\n",notifications.Count);
			int s = 0;
			foreach (Notification n in notifications) 
			{	
				m += string.Format("[{0}] msg:'{1}' Fire:'{2}' Type:'{3}'\n",s,n.alertBody,n.fireDate.ToString(), n.notificationType.ToString());
				s++;		
			}
			EB.Debug.Log(m);
		}		
	}
	#endregion
	#region SubClasses
	/// <summary>
	/// Notification subclass.
	/// </summary>
	class Notification
	{
		public string				alertBody;
		public DateTime				fireDate;
		public NotificationType		notificationType;
		
		public bool IsValid()
		{
			// All three tests must pass: a real type, a fire time later than now in local time,
			// and a non-empty message.
			return ((notificationType != NotificationType.None) && (fireDate.CompareTo(DateTime.Now) > 0) && (alertBody != string.Empty));
		}
	}
	#endregion
}
