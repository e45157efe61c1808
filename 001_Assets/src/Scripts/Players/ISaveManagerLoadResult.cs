/*
 * Completable load result exposing the session token, the saved data and its UTC save time.
 */
using System;
using LitJson;

namespace BravelandOnline.Core
{
	public interface ISaveManagerLoadResult : ICompletable
	{
		string SessionToken { get; }
		bool HasData { get; }
		JObject Data { get; }
		DateTime SavedUtc { get; }

		bool CheckImportant();
	}
}
