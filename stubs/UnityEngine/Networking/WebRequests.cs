// Stand-in plumbing for the player's networking: requests run on HttpClient while a pending request holds simulated time
// still for at most the settings' grace period of real time, so a fast local answer arrives "at once" and a dead server times out.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.StandIn
{
	public static class WebRequests
	{
		static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(120) };
		static readonly List<(Task task, Stopwatch age)> s_Pending = new List<(Task, Stopwatch)>();

		internal static Task<HttpResponseMessage> Send(string url, byte[] postData, Dictionary<string, string> headers)
		{
			var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
			if (postData != null)
			{
				request.Content = new ByteArrayContent(postData);
				string type;
				if (headers != null && headers.TryGetValue("Content-Type", out type))
					request.Content.Headers.TryAddWithoutValidation("Content-Type", type);
			}
			if (headers != null)
				foreach (var h in headers)
					if (h.Key != "Content-Type") request.Headers.TryAddWithoutValidation(h.Key, h.Value);
			var task = s_Client.SendAsync(request);
			lock (s_Pending) s_Pending.Add((task, Stopwatch.StartNew()));
			return task;
		}

		internal static void Abandon(Task task)
		{
			lock (s_Pending) s_Pending.RemoveAll(p => p.task == task);
		}

		internal static void WaitPending(int graceMilliseconds)
		{
			List<(Task task, Stopwatch age)> pending;
			lock (s_Pending)
			{
				s_Pending.RemoveAll(p => p.task.IsCompleted || p.age.ElapsedMilliseconds >= graceMilliseconds);
				pending = new List<(Task, Stopwatch)>(s_Pending);
			}
			foreach (var p in pending)
			{
				var left = graceMilliseconds - (int)p.age.ElapsedMilliseconds;
				if (left > 0)
					try { p.task.Wait(left); } catch (AggregateException) { }
			}
		}
	}
}
