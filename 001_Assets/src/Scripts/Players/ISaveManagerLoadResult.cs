using System;
using LitJson;

namespace BravelandOnline.Core
{
	/// <summary>The local save, once read: its session, its game data and whether it holds changes the server has not confirmed.</summary>
	public interface ISaveManagerLoadResult : ICompletable
	{
		string SessionToken { get; }
		bool HasData { get; }
		JObject Data { get; }
		DateTime SavedUtc { get; }

		bool CheckImportant();
	}
}
