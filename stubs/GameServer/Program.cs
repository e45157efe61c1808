// Stand-in for the game server: the program's start, the web app with its settings, and the route POST /api/{action}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

internal static class Program
{
	public static void Main(string[] args) => GameServerApp.Build(args).Run();
}

/// <summary>The settings of section "GameServer", read again for each request.</summary>
public sealed class GameServerSettings
{
	public int[] ApiVersions = { 7 };
	public bool Armageddon, DefeatOnDisconnect, DefeatNoGold;
	public float DefeatBeforeSeconds = 60, DefeatNoGoldBeforeSeconds = 30;
	public Dictionary<string, int> ArmageddonRules;
	public Dictionary<string, Dictionary<string, int>> RaidbossResources;
	public int MinClientVersion, ServerId = 1, MinNameLength = 3, MinPasswordLength = 6;
	public string TrackProject = "braveland", TrackSecret = "braveland-track-secret";
	public bool Maintenance;
	public JsonObject[] Gifts = { };

	public static GameServerSettings Read(IConfiguration configuration)
	{
		var section = configuration.GetSection("GameServer");
		return new GameServerSettings
		{
			ApiVersions = section.GetSection("ApiVersions").Get<int[]>() ?? new[] { 7 },
			MinClientVersion = section.GetValue("MinClientVersion", 0),
			ServerId = section.GetValue("ServerId", 1),
			Maintenance = section.GetValue("Maintenance", false),
			Gifts = section.GetSection("Gifts").GetChildren().Select(g => new JsonObject(g.GetChildren().Select(f =>
				KeyValuePair.Create(f.Key, int.TryParse(f.Value, out int i) ? JsonValue.Create(i) : (JsonNode)JsonValue.Create(f.Value))))).ToArray(),
			MinNameLength = section.GetValue("MinNameLength", 3),
			MinPasswordLength = section.GetValue("MinPasswordLength", 6),
			TrackProject = section.GetValue("TrackProject", "braveland"),
			TrackSecret = section.GetValue("TrackSecret", "braveland-track-secret"),
			Armageddon = section.GetValue("Armageddon", false),
			ArmageddonRules = section.GetSection("ArmageddonRules").Get<Dictionary<string, int>>(),
			RaidbossResources = section.GetSection("RaidbossResources").Get<Dictionary<string, Dictionary<string, int>>>(),
			DefeatOnDisconnect = section.GetValue("DefeatOnDisconnect", false),
			DefeatBeforeSeconds = section.GetValue("DefeatBeforeSeconds", 60f),
			DefeatNoGold = section.GetValue("DefeatNoGold", false),
			DefeatNoGoldBeforeSeconds = section.GetValue("DefeatNoGoldBeforeSeconds", 30f),
		};
	}
}

/// <summary>Builds the server: settings from appsettings.json (next to the program) and the command line, the address
/// from "Urls" (or --urls), one GameServerStore singleton, and POST /api/{action} answered by that store.</summary>
public static class GameServerApp
{
	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
		builder.Services.AddSingleton<GameServerStore>();
		var app = builder.Build();
		app.MapPost("/api/{action}", (Func<HttpContext, string, Task<IResult>>)AnswerAsync);
		app.UseWebSockets();
		app.Map("/duel/{match:int}", (Func<HttpContext, int, Task>)ServeDuelAsync);
		return app;
	}

	/// <summary>The duel socket of a match (GameServerStore.Duels.cs).</summary>
	private static Task ServeDuelAsync(HttpContext context, int match) =>
		context.RequestServices.GetRequiredService<GameServerStore>().ServeDuelSocketAsync(context, match);

	private static async Task<IResult> AnswerAsync(HttpContext context, string action)
	{
		var fields = new Dictionary<string, string>();
		var files = new Dictionary<string, byte[]>();
		JsonObject answer;
		try
		{
			var form = context.Request.HasFormContentType ? await context.Request.ReadFormAsync() : FormCollection.Empty;
			foreach (var pair in form)
				fields[pair.Key] = pair.Value.ToString();
			foreach (var file in form.Files)
			{
				using var m = new MemoryStream();
				await file.CopyToAsync(m);
				files[file.Name] = m.ToArray();
			}
			var settings = GameServerSettings.Read(context.RequestServices.GetRequiredService<IConfiguration>());
			var store = context.RequestServices.GetRequiredService<GameServerStore>();
			lock (store.Sync)
				answer = store.Handle(action, settings, fields, files);
		}
		catch (Exception e) when (e is InvalidDataException || e is IOException || e is BadHttpRequestException)
		{
			answer = GameServerStore.Error("invalid_input"); // a form that cannot be read
		}
		return Results.Text(answer.ToJsonString(), "application/json; charset=utf-8");
	}
}
