/*
 * Bridges the Sparx wallet manager and game code. Debit starts a coroutine that requests a debit
 * and stores a completion callback under the id the manager returns. The coroutine reports to the
 * caller only after OnDebitSuceeded or OnDebitFailed has resolved that id and at least minTime
 * seconds have passed. IAP events go to every registered FastWalletListener and are then raised as
 * sequence game events on this object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.IAP;
using EB.Sparx;

public class WalletListener : MonoBehaviour, global::EB.Sparx.WalletListener
{
    /// <summary>
    /// The minimum real-time delay, in seconds, between requesting a debit and calling back, so
    /// even a fast reply takes 0.6 s.
    /// </summary>
    public const float minTime = 0.6f;

    /// <summary>
    /// The constructor sets this, so it points to the most recently constructed instance.
    /// </summary>
    public static WalletListener Instance { get; set; }

    public List<FastWalletListener> _listeners = new List<FastWalletListener>();
    private Dictionary<int, EB.Action<bool>> _callbacks = new Dictionary<int, EB.Action<bool>>();
    public WalletListener()
    {
        Instance = this;
    }

    public void RegisterListener(FastWalletListener listener)
    {
        // Removing first keeps each listener in the list at most once, so registering twice never
        // doubles its notifications.
        UnregisterListener(listener);
        _listeners.Add(listener);
    }

    public void UnregisterListener(FastWalletListener listener)
    {
        _listeners.Remove(listener);
    }

    public void Debit(int value, string reason, int xpAward, EB.Action<bool> cb)
    {
        // Negative amounts are clamped to 0, and a zero debit calls back true at once without
        // contacting the wallet manager; Debit(-5, ...), for example, succeeds immediately.
        value = Mathf.Max(0, value);
        if (value == 0)
        {
            cb.Invoke(true);
            return;
        }
        EB.Coroutines.Run(DoDebit(value, reason, xpAward, cb));
    }

    private IEnumerator DoDebit(int value, string reason, int xpAward, EB.Action<bool> cb)
    {
        int id = Hub.Instance.WalletManager.Debit(value, reason);		
        bool result = false;
        bool done = false;
        float wait = Time.realtimeSinceStartup + minTime;
        // The callback is keyed by the manager's id, and spending is recorded in the profile only
        // on success.
        _callbacks[id] = (r) =>
        {
            result = r;
            done = true;
            if(r)
            {
                Profile.Instance.HardCurrencySpent(value, reason, xpAward);
            }
        };
        // Leaves only when the result has arrived and the delay has passed: a reply after 0.1 s
        // still waits until 0.6 s, while a reply after 2 s returns on the next frame.
        while (!done || Time.realtimeSinceStartup < wait)
        {
            yield return 1;
        }
        cb.Invoke(result);
    }

    #region wallet listener
    public void OnBalanceUpdated(int balance)
    {
    }

    public void OnCreditSuceeded(int id)
    {
    }

    public void OnDebitFailed(int id)
    {
        EB.Action<bool> cb;
        // The entry is removed before invoking, so a repeated notification for the same id finds
        // nothing and is ignored.
        if (_callbacks.TryGetValue(id, out cb))
        {
            _callbacks.Remove(id);
            cb.Invoke(false);
        }
    }

    public void OnDebitSuceeded(int id)
    {
        EB.Action<bool> cb;
        if (_callbacks.TryGetValue(id, out cb))
        {
            _callbacks.Remove(id);
            cb.Invoke(true);
        }
    }
    #endregion
	
    #region IAP
	
    public void OnOffersFetched()
    {
        // The list is copied so listeners can register or unregister inside their callbacks
        // without breaking the loop; the other IAP handlers below do the same.
        List<FastWalletListener> listeners = new List<FastWalletListener>(_listeners);
        foreach(var listener in listeners)
        {
            listener.OnOffersFetched();
        }
        EB.Sequence.Component.Activate(this.gameObject, "OnOffersFetched", typeof(SequenceEvent_GameEvent));
    }

    public void OnOfferPurchaseFailed( string error )
    {
        List<FastWalletListener> listeners = new List<FastWalletListener>(_listeners);
        foreach(var listener in listeners)
        {
            listener.OnOfferPurchaseFailed( error );
        }
        EB.Sequence.Component.Activate(this.gameObject, "OnOfferPurchaseFailed", typeof(SequenceEvent_GameEvent));
    }

    public void OnOfferPurchaseSuceeded(EB.IAP.Item item)
    {
        List<FastWalletListener> listeners = new List<FastWalletListener>(_listeners);
        foreach(var listener in listeners)
        {
            listener.OnOfferPurchaseSucceeded(item);
        }
        EB.Sequence.Component.Activate(this.gameObject, "OnOfferPurchaseSucceeded", typeof(SequenceEvent_GameEvent));
    }

    public void OnOfferPurchaseCanceled()
    {
        List<FastWalletListener> listeners = new List<FastWalletListener>(_listeners);
        foreach(var listener in listeners)
        {
            listener.OnOfferPurchaseCanceled();
        }
        EB.Sequence.Component.Activate(this.gameObject, "OnOfferPurchaseCanceled", typeof(SequenceEvent_GameEvent));
    }
	
    #endregion
}
