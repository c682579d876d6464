/*
 * Forwards ad-network app credentials to a Java-side bridge singleton through Unity's Android JNI
 * wrappers; Instance creates this object on first use, and its constructor fetches the bridge that
 * both setters call into.
 */
using UnityEngine;

public class ChartboostConfig  
{
	private static readonly string AndroidBridge = "com.supersonic.unity.androidbridge.AndroidBridge";
	
	private static AndroidJavaObject _androidBridge;
	
	private static ChartboostConfig mInstance;
	   
		public static ChartboostConfig Instance
		{
					get
						{
								if(mInstance == null)
								{mInstance = new ChartboostConfig();}
									return mInstance;
						}
		 }  

    /// <summary>
    /// The bridge is stored in a static field, so the setters work only after this constructor has
    /// run, which Instance ensures.
    /// </summary>
    public ChartboostConfig()
    {    
	using (AndroidJavaClass cls = new AndroidJavaClass(ChartboostConfig.AndroidBridge))
            {
                _androidBridge = cls.CallStatic<AndroidJavaObject>("getInstance");  
			}

    }
	
	public void setAppId (string appId){	_androidBridge.Call("setChartboostAppId", appId ); }
	
	public void setAppSignature (string appSignature) { _androidBridge.Call("setChartboostAppSignature", appSignature); }
}
