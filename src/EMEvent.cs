using System;
using System.Collections;
using System.Text;

using UnityEngine;

/// <summary>
/// Mental event.
/// </summary>
public class EMEvent
{

	#region properties

	/// <summary>
	/// Gets the name.
	/// </summary>
	/// <value>The name.</value>
	public string Name
	{
	    get
	    {
			return name;
	    }
	}
    private string name;

	/// <summary>
	/// Gets the name of the param if any.
	/// </summary>
	/// <value>The name of the param.</value>
	public string ParamName
    {
        get
        {
			return paramName;
        }
    }
    private string paramName;
	
	/// <summary>
	/// Gets the value of the param if any
	/// </summary>
	/// <value>The value of the param.</value>
	public string ParamValue
    {
        get
        {
			return paramValue;
        }
    }
    private string paramValue;
	
	/// <summary>
	/// Gets the dictionary.
	/// </summary>
	/// <value>The dictionary.</value>
	public Hashtable Data
	{
		get
		{
			return data;
		}
	}
	private Hashtable data;

    /// <summary>
    /// Sender types this event is filtered against. Null means no types are listed.
    /// </summary>
    private Type[] senderTypes;
    /// <summary>
    /// True: senderTypes lists the only senders allowed. False: it lists the senders excluded.
    /// </summary>
    private bool whiteList;
    #endregion

    #region constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="EMEvent"/> class.
    /// </summary>
    /// <param name="newName">New name.</param>
    /// <param name="newData">New dictionary.</param>
    public EMEvent(string newName, Hashtable newData) {
		// This constructor leaves senderTypes null and whiteList false, so IsWhiteListedFor
		// accepts every sender.
		name = newName;
        paramName = string.Empty;
        paramValue = string.Empty;
		data = newData;
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="EMEvent"/> class.
	/// </summary>
	/// <param name="newName">New name.</param>
	/// <param name="newParamName">New param name.</param>
	/// <param name="newParamValue">New param value.</param>
	/// <param name="newData">New dictionary.</param>
	public EMEvent(string newName, string newParamName, string newParamValue, Hashtable newData) {
		name = newName;
		paramName = newParamName;
        paramValue = newParamValue;
		data = newData;
        senderTypes = null;
        whiteList = false;
	}

    /// <summary>
    /// Initializes a new instance of the <see cref="EMEvent"/> class.
    /// </summary>
    /// <param name="newName">New name.</param>
    /// <param name="newData">New dictionary.</param>
    /// <param name="newSenderTypes">New sender type(s).</param>
    /// <param name="doWhiteList">True:   New sender type(s) is treated as White List.</para> 
    /// <param name="doWhiteList">False:  New sender type(s) is treated as Black List.</para> 
    public EMEvent(string newName, Hashtable newData, Type[] newSenderTypes, bool doWhiteList) {
        name = newName;
        paramName = string.Empty;
        paramValue = string.Empty;
        data = newData;
        senderTypes = newSenderTypes;
        whiteList = doWhiteList;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="EMEvent"/> class.
    /// </summary>
    /// <param name="newName">New name.</param>
    /// <param name="newParamName">New param name.</param>
    /// <param name="newParamValue">New param value.</param>
    /// <param name="newData">New dictionary.</param>
    /// <param name="newSenderTypes">New sender type(s).</param>
    /// <param name="doWhiteList">True:   New sender type(s) is treated as White List.</para> 
    /// <param name="doWhiteList">False:  New sender type(s) is treated as Black List.</para> 
    public EMEvent(string newName, string newParamName, string newParamValue, Hashtable newData, Type[] newSenderTypes, bool doWhitelist) {
        name = newName;
        paramName = newParamName;
        paramValue = newParamValue;
        data = newData;
        senderTypes = newSenderTypes;
        whiteList = doWhitelist;
    }

    #endregion

    /// <summary>
    /// Returns true when a sender of checkType may receive this event. Whitelist mode needs
    /// checkType in senderTypes, and blacklist mode needs it absent. Only exact types match, so
    /// subclasses of a listed type do not. With null senderTypes, a whitelist accepts nothing and a
    /// blacklist accepts everything.
    /// </summary>
    public bool IsWhiteListedFor(Type checkType) {
        bool foundType = false;
        if(senderTypes != null) {
            foreach(Type t in senderTypes) {
                if(checkType == t) {
                    foundType = true;
                }
            }
        }
        // The equality covers both modes: listed with whitelist passes, and unlisted with
        // blacklist passes.
        return whiteList == foundType;
    }

    /// <summary>
    /// Simple debug via Log
    /// </summary>
    public override string ToString () {
        StringBuilder sb = new StringBuilder();
        if (Data != null) {
            foreach (DictionaryEntry pair in Data) {
                sb.Append("{" + pair.Key + ", " + pair.Value + "}");
            }
        }
        // The param block is printed whenever ParamName is not string.Empty, which includes a null
        // ParamName.
        return Name + ((ParamName != string.Empty) ? " - [" + ParamName + ", " + ParamValue + "] -" : "") + " " + sb.ToString();
    }
}
