/*
 * Sends in-app-purchase queries to a server as DES-encrypted POST bodies and sets AllowIAP from
 * the replies. Requests wait in a first-in, first-out queue and run one at a time. DoRequest
 * enqueues a request, DoOneRequest encrypts the front entry and starts a WWW post, Update polls it
 * each frame, and DoResponse decrypts the reply and passes its JSON to that request's callback.
 * currentRequest marks the one request in flight and must be cleared before the next can start.
 * When online is false, the Request_ methods build a success reply locally instead.
 */
using UnityEngine;
using SimpleJSON;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;

public class IAPHelper : MonoBehaviour {

	public static IAPHelper inst;
	/// <summary>
	/// Builds the singleton on a new GameObject that survives scene loads; AddComponent runs Awake
	/// at once, so the queue exists before the package name is logged.
	/// </summary>
	public static void Create() {
		if(null == inst) {
			Debug.Log ("#####################INITIALIZE######################");
			GameObject contactsPluginObject = new GameObject("IAPHelper");
			inst = contactsPluginObject.AddComponent<IAPHelper>();
			DontDestroyOnLoad(contactsPluginObject);
		    Debug.Log ("####MYPACKAGE:"+inst.GetPackageName());
		}
	}

	#region "Encrypt/Descrypt"
	private class HttpRequest
	{
		public string URL;
		public string Data;
		public Action<string> Callback;
	}

	List<HttpRequest> requestQueue;
	HttpRequest currentRequest;
	string hostURL;
	WWW www;

	void Awake()
	{
		// Setting inst here also makes a scene-placed instance the singleton.
		inst = this;
		requestQueue = new List<HttpRequest>();
		hostURL = "game.example:8081/client";
		online = true;
		AllowIAP = true;
	}

	private byte[] Encrypt(string data)
	{   
		// ECB with PKCS7 pads to whole 8-byte DES blocks, so a 13-byte payload encrypts to 16
		// bytes and a 16-byte one to 24.
		var serviceProvider = new DESCryptoServiceProvider {
			Mode = CipherMode.ECB,
			Padding = PaddingMode.PKCS7 , 
			Key = Encoding.UTF8.GetBytes("CHANGEME")
		};

		using (var ms = new  MemoryStream())
		{
			var data1 = Encoding.UTF8.GetBytes(data);
			using (var cs = new CryptoStream(ms, serviceProvider.CreateEncryptor(), CryptoStreamMode.Write))
			{
				cs.Write(data1,0,data1.Length);
				cs.FlushFinalBlock();
			}
			return ms.ToArray();
		}
	}

	private string Descrypt(byte[] data) {
		// Must match Encrypt's mode, padding and key, or server replies will not decode.
		var serviceProvider = new DESCryptoServiceProvider {
			Mode = CipherMode.ECB ,
			Padding = PaddingMode.PKCS7 ,
			Key = Encoding.UTF8.GetBytes("CHANGEME") 
		};

		using (var ms = new MemoryStream())
		{
			using (var cs = new CryptoStream(ms, serviceProvider.CreateDecryptor(), CryptoStreamMode.Write)) { 
				cs.Write(data,0, data.Length); 
				cs.FlushFinalBlock();
			} 
			byte[] plainBuffer = ms.ToArray();
			return Encoding.UTF8.GetString(plainBuffer);
		}

	}
	#endregion

	/// <summary>
	/// Moves the oldest queued request into currentRequest and posts its encrypted body, with the
	/// command id in the cmd header rather than the URL; an empty queue does nothing.
	/// </summary>
	private void DoOneRequest()
	{
		if(requestQueue.Count > 0) {
			currentRequest = requestQueue[0];
			requestQueue.RemoveAt(0);

			byte[] encData = Encrypt(currentRequest.Data);
			string url = string.Format("http://{0}",hostURL);

			Dictionary<string, string> header = new Dictionary<string, string> ();
			header.Add("cmd",currentRequest.URL);
			www = new WWW(url, encData, header);
		}
		else 
			return;
	}

	private void DoRequest(string url, string data, Action<string> callback) {

		var req = new HttpRequest ();
		req.URL = url;
		req.Data = data;
		req.Callback = callback;
		requestQueue.Add (req);
		// Starts at once only when nothing is in flight; otherwise Update starts it after the
		// current post finishes.
		if (null == currentRequest)
			DoOneRequest();
	}

	private void DoResponse(byte[] data)
	{
		string jsonData = Descrypt(data);

		try{
			// Cleared before parsing, so a bad reply or a nonzero errorCode still frees the queue.
			var requestTail = currentRequest;
			currentRequest = null;

			var jNode = JSONNode.Parse(jsonData);
			int errCode = jNode["errorCode"].AsInt;
			// A nonzero errorCode is only logged and the callback is skipped, so AllowIAP keeps
			// its previous value.
			if(errCode != 0) {
				string errMsg = jNode["errorMsg"].ToString();
				if(string.IsNullOrEmpty(errMsg))
					errMsg = "ErrorMessage: "+errCode;
				Debug.Log ("#Error: "+errMsg);
				return;
			}

			if(null != requestTail.Callback) 
				requestTail.Callback(jsonData);

		}catch(Exception e) {
			Debug.Log("DoResponse error: "+e.Message);
		}

	}

	/// <summary>
	/// Runs once per frame: with no request in flight it tries to start the next one, otherwise it
	/// waits for the post to finish.
	/// </summary>
	void Update()
	{
		if(null == currentRequest) {
			DoOneRequest();
		}
		else if(www.isDone)
		{
			WWW tempWWW = www;
			www = null;

			if(string.IsNullOrEmpty(tempWWW.error))
			{
				Debug.Log("Success");
				DoResponse(tempWWW.bytes);
			}
			else
			{
				Debug.Log("error: "+tempWWW.error);
				// A transport error drops the request without calling its callback, so the queue
				// moves on.
				currentRequest = null;
		    }
			tempWWW.Dispose();
		}
	}

	public bool AllowIAP;
	bool online;

	/// <summary>
	/// Reads the package name from the current Android activity's application context; if any step
	/// throws, the exception is logged and Unknown is returned.
	/// </summary>
	string GetPackageName() {
		string packageName = "Unknown";
		try {
			using(AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using(AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using(AndroidJavaObject context = jo.Call<AndroidJavaObject>("getApplicationContext"))
					{
						packageName = context.Call<string>("getPackageName");
					}
				}
			}
		} catch(Exception e) {
			Debug.Log ("#Exception: "+e.Message+", "+e.StackTrace);
		}
		return packageName;
	}

	public void Callback_IAPFlag(string result)
	{
		var json = JSONNode.Parse(result);
		var data = json["data"];
		// Any positive allowIAP enables purchases; 0 or a negative value disables them.
		AllowIAP = data["allowIAP"].AsInt > 0;
		Debug.Log("##: "+AllowIAP);
	}

	public void Request_IAPFlag()
	{
		Debug.Log("#Request_IAPFlag");
		var jObj = new SimpleJSON.JSONObject ();
		jObj.Add("package", GetPackageName ());
		// Command 1 asks for the flag; the reply arrives later through Update.
		if(online)
			inst.DoRequest ("1", jObj.ToString (), Callback_IAPFlag);
		else
			Offline_IAPFlag(jObj.ToString (), Callback_IAPFlag );
	}

	/// <summary>
	/// Passes the callback a reply shaped like a server success with allowIAP 1, synchronously; the
	/// request JSON is not read.
	/// </summary>
	void Offline_IAPFlag(string jsonData, Action<string> resultCallback) {

		SimpleJSON.JSONObject res = new SimpleJSON.JSONObject ();
		res.Add("errorCode", new SimpleJSON.JSONNumber("0"));
		var dataNode = new SimpleJSON.JSONObject ();
		dataNode.Add ("allowIAP", new SimpleJSON.JSONNumber("1"));
		res.Add("data",dataNode);

		resultCallback(res.ToString());
	}

	public void Callback_CommitIAP(string result)
	{
		var json = JSONNode.Parse(result);
		var data = json["data"];
		AllowIAP = data["allowIAP"].AsInt > 0;
		Debug.Log("##: "+AllowIAP);
	}

	public void Request_CommitIAP(string productId)
	{
		var jObj = new SimpleJSON.JSONObject ();
		jObj.Add("package", GetPackageName ());
		jObj.Add("pid", productId);
		// Command 2 sends the package name and product id; its reply updates AllowIAP the same
		// way.
		if(online)
			inst.DoRequest ("2", jObj.ToString (), Callback_CommitIAP);
		else
			Offline_CommitIAP (jObj.ToString (), Callback_CommitIAP);
	}

	void Offline_CommitIAP(string jsonData, Action<string> resultCallback) {

		SimpleJSON.JSONObject res = new SimpleJSON.JSONObject ();
		res.Add("errorCode", new SimpleJSON.JSONNumber("0"));
		var dataNode = new SimpleJSON.JSONObject ();
		dataNode.Add ("allowIAP", new SimpleJSON.JSONNumber("1"));
		res.Add("data",dataNode);

		resultCallback(res.ToString());
	}
}
