using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A object that holds information about buffs that are active for an individual. It can receive data
/// and it can be used to receive buff information. 
/// </summary>
public class ActiveBuffContainer
{

    /// <summary>
    /// Event that is called every time buff data is refreshed
    /// </summary>
    public static Action<int> OnActiveBuffsReceived;
    bool isEnemy = false;

    /// <summary>
    /// The internal list of active buffs
    /// </summary>
    internal List<ActiveBuff> 
        _activeBuffs = new List<ActiveBuff>();

    int activeBuffRequestID = -1;

    /// <summary>
    /// Returns true if information about buffs of the indicated category are present in the current data set.
    /// </summary>
    internal bool IsIndicatorVisible(BuffCategory category)
    {
        // When all general indicator bools are false, we'll check buffs until we fins one and return true
        // or run out of buffs to check. This is a quick way to treat some categories differently from others.
        bool checkEverything = false;

        // This is special case code. Buffs of these categories have their own specific
        // indicator configurations. We do this to circumvent them.
        // for example: BUFF_SHOP_STRONGHOLD, BUFF_SHOP_TACTICS, BUFF_SHOP_UNITS;

        switch (category)
        {
            case BuffCategory.BUFF_SHOP_STRONGHOLD:
            case BuffCategory.BUFF_SHOP_TACTICS:
            case BuffCategory.BUFF_SHOP_UNITS:
                // For the three shop categories, any buff from any one of the shop categories
                // makes the indicator visible.
                checkEverything = true;
                break;
        }

        for (int i = 0; i < _activeBuffs.Count; ++i)
        {
            if (category == _activeBuffs[i].staticBuff.category)
            {
                return true;
            }
            else if (checkEverything)
            {
                // Here we check even our special categories
                if (_activeBuffs[i].staticBuff.category == BuffCategory.BUFF_SHOP_STRONGHOLD ||
                    _activeBuffs[i].staticBuff.category == BuffCategory.BUFF_SHOP_TACTICS ||
                    _activeBuffs[i].staticBuff.category == BuffCategory.BUFF_SHOP_UNITS)
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    internal float GetBuffAmountByID(BuffID buffID)
    {
        for (int i = 0; i < _activeBuffs.Count; ++i)
        {
            if (buffID == _activeBuffs[i].staticBuff.ID && _activeBuffs[i].endTime > NetworkManager.Now)
            {
                // A yield of 25 returns 1.25; the first matching buff that has not expired wins,
                // and a missing or expired buff returns 1, so callers can multiply by the result.
                return 1 + _activeBuffs[i].staticBuff.yield / 100f;
            }
        }
        return 1f;
    }

    internal float GetBuffAmountByType(buffYieldType type)
    {
        float amount = 0;

        for (int i = 0; i < _activeBuffs.Count; ++i)
        {
            if (type == _activeBuffs[i].staticBuff.yieldType && _activeBuffs[i].endTime > NetworkManager.Now)
            {
                // Yields of every unexpired buff of this type add up before the base of 1 is
                // applied, so yields of 10 and 15 give 1.25.
                amount += _activeBuffs[i].staticBuff.yield / 100f;
            }
        }

        return 1 + amount;
    }

    internal bool GetBuffStatusByID(BuffID buffID)
    {
        for (int i = 0; i < _activeBuffs.Count; ++i)
        {
            if (buffID == _activeBuffs[i].staticBuff.ID)
            {
                // An expired entry with this ID is skipped, so a later entry with the same ID
                // that is still running is found.
                if (_activeBuffs[i].endTime > NetworkManager.Now)
                    return true;
                else
                    continue;
            }
        }
        return false;
    }

    internal ActiveBuff GetActiveBuffByID(BuffID buffID)
    {
        ActiveBuff activeBuff;
        for (int i = 0; i < _activeBuffs.Count; ++i)
        {
            if (buffID == _activeBuffs[i].staticBuff.ID)
            {
                if (_activeBuffs[i].endTime > NetworkManager.Now)
                    return _activeBuffs[i];
                else
                    continue;
            }

        }
        // Callers always get an object back: a missing or expired buff comes back as a freshly
        // initialised ActiveBuff rather than null.
        activeBuff = new ActiveBuff();
        activeBuff.Init();
        return activeBuff;
    }

    /// <summary>
    /// Sends a data request to the back end that will get all the active buffs.
    /// This is an asynchronous request. After the request has processed, the
    /// OnActiveBuffsReceived action will be fired.
    /// </summary>
    /// <param name="playerId">The id of the account who's buff we're getting information about</param>
    /// <param name="requestID">Receives the id for this request when it is sent.</param>
    /// <returns>True if the request was sent.</returns>
    internal bool GetActiveBuffs(string playerId, ref int requestID)
    {
        // Return if we are already waiting for data
        if (activeBuffRequestID != -1)
        {
            // Only one fetch can be in flight at a time; -1 means no request is pending.
            return false;
        }

        // Return if the static data hasn't been loaded
        if (BuffManager.Instance == null || !BuffManager.Instance._dataLoaded)
        {
            // Incoming buff IDs are matched against the manager's static data, so nothing is
            // fetched before that data has loaded.
            return false;
        }

        // Request the data
        requestID = activeBuffRequestID = NetworkManager.Instance.SecureRequest(
                            new UrlRequest(
                                    "/buffs/" + playerId,
                                    null,
                                    OnBuffsReceived));

        /// Check if this is an enemy request
        if (playerId != GameManager.Instance.PlayerId)
            isEnemy = true;

        return true;
    }

    private void OnBuffsReceived(string data)
    {
        if(this == null)
        {
            return;
        }
        {

            /// Check that the manager is there.
            /// Guards against the manager being destroyed before the data arrives.
            if (BuffManager.Instance == null || BuffManager.Instance._buffStats == null)
            {
                activeBuffRequestID = -1;
                return;
            }
        }


        // PlayerStatus has already changed to someone else, so this data is irrelevant
        if (activeBuffRequestID != NetworkManager.Instance.LastCompletedRequestID)
        {
            // A reply for anything other than the most recently completed request is dropped, so a
            // late reply cannot overwrite a newer player's buffs.
            activeBuffRequestID = -1;
            return;
        }

        if (_activeBuffs.Count > 0)
        {
            // Existing buffs are cleared from the local list only before the fresh list is
            // applied; the back end keeps them.
            RemoveAllBuffs(false);
        }

        // The request ID is copied before the pending marker resets, so listeners still learn
        // which request finished.
        int doNotExplode = activeBuffRequestID;
        activeBuffRequestID = -1;

        // Any reply containing the text "null" counts as no buffs; the list has already been
        // cleared above, and listeners are still told.
        if (data == null || data.Contains("null"))
        {
            if (OnActiveBuffsReceived != null)
            {
                OnActiveBuffsReceived(doNotExplode);
            }
            return;
        }

        JALROTIA_JSONObject buffJson = new JALROTIA_JSONObject(data);
        List<JALROTIA_JSONObject> buffArray = buffJson.list;

        ActiveBuff activeBuff;
        BuffID buffID = BuffID.NONE;
        JALROTIA_JSONObject wrapper;
        for (int j = 0; j < buffArray.Count; ++j)
        {
            activeBuff = new ActiveBuff();

            if (!ToolKit.TryParseEnum(ref buffID, GetString(buffArray[j], "buffid")))
            {
                Debug.LogWarning("Parsing failed. BuffContainer tried to parse BuffID. " + isEnemy);
                continue;
            }

            foreach (StaticBuff item in BuffManager.Instance._buffStats)
            {
                if (item.ID == buffID)
                {
                    activeBuff.staticBuff = item;
                    break;
                }
            }

            // This check relies on a new ActiveBuff carrying a staticBuff whose ID is NONE when no
            // static entry matched.
            if (activeBuff.staticBuff.ID == BuffID.NONE)
            {
                Debug.LogWarning("BuffManager could not find buffID " + buffID.ToString());
                continue;
            }

            wrapper = buffArray[j].GetField("endtime");

            if (wrapper && wrapper.IsString)
            {
                // The end time must use the same culture format that SendNewBuffToBackEnd writes.
                // If parsing fails the end time stays at its default, and the buff is treated as
                // expired.
                DateTime.TryParse(wrapper.str, new CultureInfo("fi-FI"), DateTimeStyles.None ,out activeBuff.endTime);
                // Only buffs that are still running are kept

                if (activeBuff.endTime > NetworkManager.Now)
                {
                    _activeBuffs.Add(activeBuff);
                }

                else
                {
                    /// Only remove effect from local player
                    if (GameManager.Instance != null && !isEnemy)
                    {
                        // An expired buff is removed only on the back end, because it was never
                        // added to the local list.
                        RemoveBuff(activeBuff.staticBuff, false, true);
                    }
                }

                /// Refresh buffIDs that came from server
                if (BuffManager.OnRefresh != null && GameManager.Instance != null && !isEnemy)
                {
                    // This refresh also fires for expired buffs, still passing true.
                    BuffManager.OnRefresh(buffID, true, isEnemy);
                }  
            }
            else
            {
                Debug.LogWarning("BuffManager could not parse endTime " + wrapper);
            }
        }

        if (OnActiveBuffsReceived != null)
        {
            OnActiveBuffsReceived(doNotExplode);
        }
    }

    internal void RemoveAllBuffs(bool backend = true)
    {
        // The loop runs backwards because RemoveBuff takes entries out of _activeBuffs during
        // iteration.
        for (int i = _activeBuffs.Count - 1; i >= 0; --i)
        {
            RemoveBuff(_activeBuffs[i].staticBuff, true, backend);
        }

        if (isEnemy && BuffManager.OnIndicatorUpdate != null)
        {
            BuffManager.OnIndicatorUpdate();
        }

        _activeBuffs.Clear();
    }

    /// <summary>
    /// ActiveBuffContainer is not a MonoBehaviour, so Unity never calls this; it only runs if
    /// called explicitly.
    /// </summary>
    private void OnDestroy()
    {
        if (activeBuffRequestID != -1 && NetworkManager.Instance != null)
        {
            NetworkManager.Instance.CancelRequest(activeBuffRequestID);
            activeBuffRequestID = -1;
            if (isEnemy && BuffManager.OnIndicatorUpdate != null)
            {
                BuffManager.OnIndicatorUpdate();
            }
        }
    }
    
    /// <summary>
    /// Helper function to call JALROTIA_JSONObject's GetString function.
    /// </summary>
    protected string GetString(JALROTIA_JSONObject j, string key)
    {
        // A missing key yields an empty string, which then fails the enum parse.
        if (j[key] == null)
            return String.Empty;

        return j[key].str;
    }

    internal void AddNewBuff(BuffID buffID)
    {
        if (isEnemy)
        {
            return;
        }

        StaticBuff buff;
        buff = new StaticBuff();
        buff.Init();

        if (!BuffManager.Instance.GetBuffStat(buffID, ref buff))
            return;

        ActiveBuff ab;
        ab = new ActiveBuff();
        ab.Init();
        ab.staticBuff = buff;

        // Calculate an approx. buff end time... will be checked in sendnew.
        ab.endTime = NetworkManager.Now + new TimeSpan(buff.duration, 0, 0);

        // Add it in case we can't connect to the server to
        // get the latest time...
        _activeBuffs.Add(ab);

        // Send the new time
        SendNewBuffToBackEnd(buffID, ab.endTime);

        // Refresh buffIDs that came from server
        if (BuffManager.OnRefresh != null)
        {
            BuffManager.OnRefresh(buffID, true, isEnemy);
        }
    }

    internal void AddNewBuff(BuffID buffID, int duration)
    {
        if (isEnemy)
        {
            return;
        }

        StaticBuff buff;
        buff = new StaticBuff();
        buff.Init();

        if (!BuffManager.Instance.GetBuffStat(buffID, ref buff))
            return;

        // The caller's duration, in hours, replaces the static value only on this copy that the
        // active buff stores.
        buff.duration = duration;

        ActiveBuff ab;
        ab = new ActiveBuff();
        ab.Init();
        ab.staticBuff = buff;

        // Calculate an approx. buff end time... will be checked in sendnew.
        ab.endTime = NetworkManager.Now + new TimeSpan(buff.duration, 0, 0);

        // Add it in case we can't connect to the server to
        // get the latest time...
        _activeBuffs.Add(ab);

        // Send the new time
        SendNewBuffToBackEnd(buffID, ab.endTime);

        // Refresh buffIDs that came from server
        if (BuffManager.OnRefresh != null)
        {
            BuffManager.OnRefresh(buffID, true, isEnemy);
        }
    }

    private void SendNewBuffToBackEnd(BuffID buffID, DateTime endTime)
    {
        JALROTIA_JSONObject sendJSObject = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
        sendJSObject.AddField("buffid", buffID.ToString());
        // The fi-FI culture must match the parse in OnBuffsReceived, or end times read back
        // wrongly.
        sendJSObject.AddField("endtime", endTime.ToString(new CultureInfo("fi-FI")));

        NetworkManager.Instance.SecureRequest(
            new UrlRequest(
                    "/buffs/add/" + GameManager.Instance.PlayerId,
                    new Hashtable { { "data", sendJSObject.ToString() } }));
    }

    internal void RemoveBuff(StaticBuff buff, bool removeActive = true, bool removeBackend = true)
    {
        if (removeActive)
        {
            // Only the first entry with a matching ID is removed. The break is required because
            // removing from a List during foreach would throw on the next step.
            foreach (ActiveBuff item in _activeBuffs)
            {
                if (item.staticBuff.ID == buff.ID)
                {
                    _activeBuffs.Remove(item);
                    break;
                }
            }
        }

        /// Send buff information to back end
        if (removeBackend && !isEnemy)
        {
            JALROTIA_JSONObject sendJSObject = new JALROTIA_JSONObject(JALROTIA_JSONObject.Type.OBJECT);
            sendJSObject.AddField("buffid", buff.ID.ToString());

            NetworkManager.Instance.SecureRequest(
                new UrlRequest(
                        "/buffs/remove/" + GameManager.Instance.PlayerId,
                        new Hashtable { { "data", sendJSObject.ToString() } }));
        }
        

        /// Removing buffs updates icons so message should be sent here
        if (isEnemy && BuffManager.OnIndicatorUpdate != null)
        {
            BuffManager.OnIndicatorUpdate();
        }

        // Refresh buffIDs that came from server
        if (BuffManager.OnRefresh != null)
        {
            BuffManager.OnRefresh(buff.ID, false, isEnemy);
        }
    }
}
