/*
 * Sends one form request to a list of hosts with failover and is driven by polling. Nothing is
 * sent until status is first read, and each read of status advances the request one step. Reaching
 * a final state stores the result or error, runs the subclass hook DoComplete, then runs the
 * queued callbacks. Callers must keep reading status, or dispose, for callbacks to fire.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace BravelandOnline.Core
{
	public class RemoteRequest : IDisposable
	{
		private readonly string[] _hosts;
		private readonly string _action;
		private readonly WWWForm _form;
		/// <summary>
		/// Starts at -1 so the first NextHost call selects host 0.
		/// </summary>
		private int _hostIndex = -1;
		private WWW _www;
		private float _deadline;
		private RemoteRequestStatus _status = RemoteRequestStatus.Working;
		private List<Action<RemoteRequest>> _completed;

		public RemoteRequest(string[] hosts, string action, WWWForm form)
		{
			_hosts = hosts ?? new string[0];
			_action = action;
			_form = form ?? new WWWForm();
		}

		public RemoteRequestStatus status
		{
			get
			{
				if (_status == RemoteRequestStatus.Working)
					Advance();
				return _status;
			}
		}

		public RemoteError error { get; private set; }

		public JObject result { get; private set; }

		protected WWWForm form
		{
			get { return _form; }
		}

		public void OnCompleted(Action<RemoteRequest> callback)
		{
			if (callback == null)
				return;
			// Reading status here also advances the request. If it has already finished, the
			// callback runs at once instead of being queued.
			if (status != RemoteRequestStatus.Working)
			{
				callback(this);
				return;
			}
			if (_completed == null)
				_completed = new List<Action<RemoteRequest>>(1);
			_completed.Add(callback);
		}

		private void Advance()
		{
			if (_www == null)
			{
				if (!NextHost())
					return;
			}

			// A host that passes its deadline without answering is dropped for the next one. After
			// the last host, the request fails with ErrorHttpTimeout.
			if (!_www.isDone)
			{
				if (Time.realtimeSinceStartup < _deadline)
					return;
				if (!NextHost())
					Finish(null, new RemoteError(Remote.ErrorHttpTimeout));
				return;
			}

			// Text and error are read before Dispose, since the WWW is released right after.
			var text = _www.text;
			var wwwError = _www.error;
			_www.Dispose();
			_www = null;

			if (!string.IsNullOrEmpty(wwwError))
			{
				// A WWW error starting with "5" (an HTTP 5xx status) ends the request as
				// ErrorServer without trying other hosts. Any other transport error moves on and
				// fails with ErrorHttp only when hosts run out.
				if (wwwError.StartsWith("5"))
					Finish(null, new RemoteError(Remote.ErrorServer));
				else if (!NextHost())
					Finish(null, new RemoteError(Remote.ErrorHttp));
				return;
			}

			JObject answer = null;
			try
			{
				answer = JValue.FromJson(text) as JObject;
			}
			catch (Exception)
			{
			}

			// Unparsable or non-object JSON fails at once, without failover.
			if (answer == null)
			{
				Finish(null, new RemoteError(Remote.ErrorInvalidResponse));
				return;
			}

			// A non-empty "error" field in the answer becomes the error code, with the answer's
			// "extra" object attached.
			var code = answer.String("error");
			if (!string.IsNullOrEmpty(code))
				Finish(null, new RemoteError(code, answer.Object("extra")));
			else
				Finish(answer, null);
		}

		private bool NextHost()
		{
			if (++_hostIndex >= _hosts.Length)
				return false;
			_www = new WWW(_hosts[_hostIndex].TrimEnd('/') + "/" + _action, _form);
			// The first host gets PrimaryRequestTimeout and every later one
			// SecondaryRequestTimeout, measured in real time since startup.
			_deadline = Time.realtimeSinceStartup + (_hostIndex == 0 ? Remote.PrimaryRequestTimeout : Remote.SecondaryRequestTimeout);
			return true;
		}

		private void Finish(JObject answer, RemoteError failure)
		{
			// Status is set before DoComplete, so the hook can read status and result without
			// re-entering Advance.
			result = answer;
			error = failure;
			_status = failure == null ? RemoteRequestStatus.Success : RemoteRequestStatus.Error;
			DoComplete();
			if (_completed == null)
				return;
			// The list is detached before the calls, so each callback runs once and a callback
			// added meanwhile runs immediately through OnCompleted.
			var callbacks = _completed;
			_completed = null;
			foreach (var callback in callbacks)
				callback(this);
		}

		protected virtual void DoComplete()
		{
		}

		public void Dispose()
		{
			if (_www != null)
			{
				_www.Dispose();
				_www = null;
			}
			// Disposing an unfinished request still completes it with ErrorHttp, so queued
			// callbacks are not left waiting.
			if (_status == RemoteRequestStatus.Working)
				Finish(null, new RemoteError(Remote.ErrorHttp));
		}
	}
}
