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
			_app = GameServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }.Concat(settings).ToArray());
			_app.StartAsync().Wait();
			Api = _app.Urls.First() + "/api/";
			Store = _app.Services.GetRequiredService<GameServerStore>();
		}

		public string Api { get; private set; }

		public GameServerStore Store { get; private set; }

		public void Dispose()
		{
			_app.StopAsync().Wait();
			((IDisposable)_app).Dispose();
		}
	}
}
