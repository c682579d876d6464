using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class RequestTests : IDisposable
{
	// A tiny server on 127.0.0.1: answers /auth and /dataset, echoes any other path, and keeps
	// the forms it was sent.
	private sealed class Listener : IDisposable
	{
		private readonly HttpListener http = new HttpListener();
		internal readonly string Url;
		internal readonly Dictionary<string, Dictionary<string, string>> Forms = new Dictionary<string, Dictionary<string, string>>();

		internal Listener()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			http.Prefixes.Add(Url + "/");
			http.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		private void Serve()
		{
			while (http.IsListening)
			{
				HttpListenerContext c;
				try { c = http.GetContext(); } catch (Exception) { return; }
				string path = c.Request.RawUrl;
				string body = new StreamReader(c.Request.InputStream).ReadToEnd();
				lock (Forms) { Forms[path] = ParseForm(body); }
				string reply;
				if (path == "/auth")
					reply = "{\"playerId\":\"0123456789abcdef01234567\",\"app_parameters\":{},\"game_parameters\":{},\"srvclk\":\"" + DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ") + "\"}";
				else if (path == "/dataset")
					reply = "{\"xplevels\":{\"xplevels\":[{\"xplevel\":1,\"requiredxp\":0}]},\"store\":{\"store\":[]}}";
				else
					reply = "{\"path\":\"" + path + "\"}";
				byte[] bytes = Encoding.UTF8.GetBytes(reply);
				c.Response.StatusCode = 200;
				c.Response.OutputStream.Write(bytes, 0, bytes.Length);
				c.Response.Close();
			}
		}

		private static Dictionary<string, string> ParseForm(string body)
		{
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach (string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] kv = pair.Split('=', 2);
				form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : string.Empty;
			}
			return form;
		}

		public void Dispose() { http.Stop(); http.Close(); }
	}

	private readonly Listener server = new Listener();

	public RequestTests()
	{
		Host.Reset();
		NetworkManager.SERVER_URL = server.Url;
		new GameObject("Management").AddComponent<NetworkManager>();
		Host.Step();
	}

	public void Dispose()
	{
		// Later tests load their own dataset.
		LoadConfigDataRequest.dataLoaded = false;
		Host.Reset();
		server.Dispose();
	}

	private static void StepUntil(Func<bool> done)
	{
		for (int i = 0; i < 1000 && !done(); i++)
		{
			Host.Step();
			Thread.Sleep(10);
		}
	}

	private static string Md5(string s)
	{
		return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s)));
	}

	[Fact]
	public void RequestReachesServerAndCallbackGetsBody()
	{
		string body = null;
		string data = "{\"grid\":\"g1\"}";
		NetworkManager.Instance.Request(new UrlRequest("/grids/p1", new Hashtable { { "data", data } }, s => body = s));
		StepUntil(() => body != null);

		Assert.Equal("{\"path\":\"/grids/p1\"}", body);
		Dictionary<string, string> form = server.Forms["/grids/p1"];
		Assert.Equal(data, form["data"]);
		Assert.Equal(Md5("/grids/p1" + data), form["checksum"], ignoreCase: true);
	}

	[Fact]
	public void DatasetHandsEachKeyItsOwnObject()
	{
		bool loaded = false;
		Action onLoaded = () => loaded = true;
		LoadConfigDataRequest.OnDataLoaded += onLoaded;
		NetworkManager.Instance.Request(new LoadConfigDataRequest("/dataset"));
		StepUntil(() => loaded);
		LoadConfigDataRequest.OnDataLoaded -= onLoaded;

		string xp = null;
		LoadConfigDataRequest.GetDatasetValue("xplevels", s => xp = s);
		Assert.Equal(1, new JALROTIA_JSONObject(xp)["xplevels"].Count);
		bool called = false;
		LoadConfigDataRequest.GetDatasetValue("no_such_key", s => called = true);
		Assert.False(called);
	}

	[Fact]
	public void ChecksumCoversOnlyTheNamedField()
	{
		UrlRequest withData = new UrlRequest("/buildings/b1", new Hashtable { { "data", "{}" } });
		UrlRequest withoutData = new UrlRequest("/removegiftbarrel", new Hashtable { { "id", "b1" } });

		Assert.Equal(Md5("/buildings/b1{}"), (string)withData.form["checksum"], ignoreCase: true);
		Assert.False(withoutData.form.ContainsKey("checksum"));
	}
}
