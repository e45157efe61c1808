// Stand-in for UnityEngine.WWW: an HTTP request over HttpClient (GET, or POST with form data), or a file:// read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		readonly string m_Url;
		Task<HttpResponseMessage> m_Task;
		byte[] m_Bytes;
		string m_Error;
		bool m_Done;

		public WWW(string url) : this(url, (byte[])null, null) { }

		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Url = url;
			if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
			{
				var path = new Uri(url).LocalPath;
				if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
				else m_Error = "Couldn't open file " + path;
				m_Done = true;
				return;
			}
			try
			{
				m_Task = WebRequests.Send(url, postData, headers);
			}
			catch (Exception e)
			{
				m_Error = e.Message;
				m_Done = true;
			}
		}

		void Settle()
		{
			if (m_Done || m_Task == null || !m_Task.IsCompleted) return;
			m_Done = true;
			if (m_Task.IsFaulted || m_Task.IsCanceled)
			{
				var e = m_Task.Exception != null ? m_Task.Exception.GetBaseException() : null;
				m_Error = e != null ? e.Message : "Request aborted";
				return;
			}
			var response = m_Task.Result;
			m_Bytes = response.Content.ReadAsByteArrayAsync().Result;
			if (!response.IsSuccessStatusCode)
				m_Error = (int)response.StatusCode + " " + response.ReasonPhrase;
		}

		public string url { get { return m_Url; } }

		public bool isDone { get { Settle(); return m_Done; } }

		public override bool keepWaiting { get { return !isDone; } }

		public string error { get { Settle(); return m_Error; } }

		public string text { get { Settle(); return m_Bytes == null ? string.Empty : Encoding.UTF8.GetString(m_Bytes); } }

		public Texture2D texture
		{
			get
			{
				var t = new Texture2D(2, 2);
				LoadImageIntoTexture(t);
				return t;
			}
		}

		public void LoadImageIntoTexture(Texture2D tex)
		{
			if (m_Bytes != null) tex.LoadImage(m_Bytes);
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s ?? string.Empty).Replace("%20", "+"); }

		public void Dispose()
		{
			// The HTTP request keeps running on HttpClient: Dispose only drops it from
			// WebRequests' pending list, so WaitPending stops holding time for it, whereas Unity's
			// Dispose aborts the download.
			if (m_Task != null && !m_Task.IsCompleted) WebRequests.Abandon(m_Task);
		}
	}
}
