using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Braveland.Tests
{
	/// <summary>The game server stand-in, in this process, on a free port of this machine.</summary>
	public sealed class TestServer : IDisposable
	{
		readonly WebApplication _app;

		public TestServer(params string[] settings)
		{
			// Port 0 takes a free port. The bound address is known only after the app starts.
			_app = GameServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(settings).ToArray());
			_app.StartAsync().Wait();
			// Urls holds the bound address only once StartAsync has completed.
			Api = _app.Urls.First() + "/api/";
			Store = _app.Services.GetRequiredService<GameServerStore>();
		}

		public string Api { get; private set; }

		public GameServerStore Store { get; private set; }

		/// <summary>A player the server knows, signed in (a session and a token), named after the user id.</summary>
		public GameServerPlayer AddPlayer(Action<GameServerPlayer> set = null)
		{
			// The server handles requests on its own threads, so the store is changed only under
			// Sync.
			lock (Store.Sync)
			{
				// Ids count up from 1. They stay unique only as long as players are never removed.
				var id = Store.Players.Count + 1;
				var player = new GameServerPlayer { UserId = id, Name = "Player" + id, Token = GameServerCrypto.RandomHex(32), Session = GameServerCrypto.NewSession() };
				// set runs before the player is stored, so a session it replaces is the one put in
				// Sessions.
				if (set != null)
					set(player);
				Store.Players.Add(player);
				Store.Sessions[player.Session] = player;
				return player;
			}
		}

		public void Dispose()
		{
			_app.StopAsync().Wait();
			((IDisposable)_app).Dispose();
		}
	}
}
