// Stand-in for the station's web service http://app.stationservice.example and its radio streams (not reachable
// here): a minimal API on 127.0.0.1 that the phone reaches through its proxy setting. Every answer is computed
// from the data folder: init data, ads, the songs each stream's rotation puts on air, shop offers, song info,
// endless streams with ICY metadata, and the files the data names.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace StationService
{
	public static class StationServer
	{
		public const string Host = "http://app.stationservice.example";
		/// <summary>Each stream's rotation starts over from here.</summary>
		static readonly DateTimeOffset RotationStart = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
		const int MetaInt = 16000;

		/// <summary>Starts the service on a free port of 127.0.0.1 and returns the port.</summary>
		public static int Start(string dataDir, Action<string> log = null)
		{
			var builder = WebApplication.CreateSlimBuilder();
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls("http://127.0.0.1:0");
			var app = builder.Build();
			app.Use((context, next) =>
			{
				log?.Invoke("GET " + context.Request.Path + context.Request.QueryString);
				return next();
			});

			JsonNode Read(string path) => File.Exists(Path.Combine(dataDir, path)) ? JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, path))) : null;
			JsonArray Songs(string code) => Read("songs.json")?[code]?.AsArray();
			IResult Answer(JsonNode result) => Results.Text(result == null ? "{\"success\":false}" : new JsonObject { ["success"] = true, ["result"] = result }.ToJsonString(), "application/json");
			IResult FileOf(string name, bool known) => known && File.Exists(Path.Combine(dataDir, "files", name))
				? Results.File(Path.Combine(Path.GetFullPath(dataDir), "files", name)) : Results.NotFound();

			app.MapGet("/init/{station}", (string station) => Answer(Read($"init/{station}.json")));
			app.MapGet("/ads/{station}", (string station) => Answer(Read($"ads/{station}.json")));
			app.MapGet("/playlist/{code}/{date}", (string code, string date) =>
			{
				var songs = Songs(code);
				if (songs == null || !DateTime.TryParseExact(date, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH" }, null, System.Globalization.DateTimeStyles.AssumeLocal, out var from))
					return Answer(null);
				var start = new DateTimeOffset(from).ToUnixTimeSeconds();
				var end = Math.Min(start + (date.Length > 10 ? 3600 : 86400), DateTimeOffset.Now.ToUnixTimeSeconds());
				var aired = new JsonArray();
				foreach (var (song, airtime) in Rotation(songs, start).TakeWhile(s => s.Item2 < end).Where(s => s.Item2 >= start))
					aired.Add(new JsonObject
					{
						["title"] = (string)song["title"], ["artist"] = (string)song["artist"], ["titleID"] = song["titleID"].ToString(),
						["airtime"] = airtime, ["shopable"] = song["offers"].AsArray().Count > 0,
						["cover"] = Cover(song), ["hook"] = $"{Host}/hook/{song["titleID"]}.mp3"
					});
				return Answer(aired);
			});
			app.MapGet("/shop/{code}/{titleID}", (string code, string titleID) =>
			{
				var songs = Songs(code);
				if (songs == null) return Answer(null);
				var song = songs.FirstOrDefault(s => s["titleID"].ToString() == titleID);
				var offers = new JsonArray();
				foreach (var offer in song?["offers"].AsArray() ?? new JsonArray())
				{
					var shop = (int)offer["shop"];
					var link = $"https://shop{shop}.example/track/{titleID}";
					offers.Add(new JsonObject
					{
						["titleID"] = int.Parse(titleID), ["shopItemID"] = int.Parse(titleID) * 10 + shop, ["shop"] = shop,
						["title"] = (string)song["title"], ["artist"] = (string)song["artist"], ["albumname"] = (string)song["title"],
						["trackPrice"] = offer["price"]?.DeepClone(), ["albumPrice"] = offer["price"] == null ? 9.99m : null,
						["trackLink"] = offer["price"] == null ? "" : link, ["albumLink"] = link + "/album",
						["cover100"] = $"{Host}/cover/{titleID}.png"
					});
				}
				return Answer(offers);
			});
			app.MapGet("/songinfo/{code}", (string code) =>
			{
				var songs = Songs(code);
				if (songs == null) return Answer(null);
				var song = OnAir(songs);
				return Answer(new JsonObject
				{
					["interpret"] = (string)song["artist"], ["title"] = (string)song["title"],
					["autoID"] = song["titleID"].ToString(), ["cover_url"] = Cover(song)
				});
			});
			app.MapGet("/stream/{file}", async (HttpContext context, string file) =>
			{
				var code = Path.GetFileNameWithoutExtension(file);
				var init = Read("init/HRRTL.json");
				var stream = init?["player"]["streams"].AsArray().FirstOrDefault(s => (string)s["code"] == code);
				var songs = Songs(code);
				if (stream == null || songs == null)
				{
					context.Response.StatusCode = 404;
					return;
				}
				var withMeta = context.Request.Headers["Icy-MetaData"] == "1";
				context.Response.ContentType = file.EndsWith(".aac") ? "audio/aac" : "audio/mpeg";
				context.Response.Headers["icy-name"] = (string)stream["title"];
				if (withMeta) context.Response.Headers["icy-metaint"] = MetaInt.ToString();
				// Each audio block is MetaInt zero bytes, not the encoded sound a real radio
				// stream carries; only the pacing of one block a second and the ICY metadata
				// placement between blocks stand in for a live stream.
				var audio = new byte[MetaInt];
				try
				{
					while (!context.RequestAborted.IsCancellationRequested)
					{
						await context.Response.Body.WriteAsync(audio, context.RequestAborted);
						if (withMeta)
						{
							var song = OnAir(songs);
							var text = Encoding.UTF8.GetBytes($"StreamTitle='{song["artist"]} - {song["title"]}';StreamUrl='{Cover(song)}';");
							var block = new byte[1 + (text.Length + 15) / 16 * 16];
							block[0] = (byte)((block.Length - 1) / 16);
							text.CopyTo(block, 1);
							await context.Response.Body.WriteAsync(block, context.RequestAborted);
						}
						await context.Response.Body.FlushAsync(context.RequestAborted);
						await Task.Delay(1000, context.RequestAborted);
					}
				}
				catch (OperationCanceledException)
				{
				}
			});
			app.MapGet("/cover/{file}", (string file) => FileOf("cover.png", Known(Path.GetFileNameWithoutExtension(file))));
			app.MapGet("/hook/{file}", (string file) => FileOf("hook.mp3", Known(Path.GetFileNameWithoutExtension(file))));
			app.MapGet("/files/{name}", (string name) => FileOf(name, true));

			bool Known(string titleID) => Read("songs.json").AsObject().Any(s => s.Value.AsArray().Any(song => song["titleID"].ToString() == titleID));

			app.StartAsync().Wait();
			var address = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
			return new Uri(address).Port;
		}

		/// <summary>The stream's songs one after another, each for its length, repeated from RotationStart.</summary>
		static System.Collections.Generic.IEnumerable<(JsonNode, long)> Rotation(JsonArray songs, long from)
		{
			var cycle = songs.Sum(s => (long)s["length"]);
			var start = RotationStart.ToUnixTimeSeconds();
			var airtime = start + Math.Max(0, (from - start) / cycle) * cycle;
			for (var i = 0; ; i = (i + 1) % songs.Count)
			{
				yield return (songs[i], airtime);
				airtime += (long)songs[i]["length"];
			}
		}

		/// <summary>A song's own cover URL, else the one the service serves by its title id.</summary>
		static string Cover(JsonNode song) => (string)song["cover"] ?? $"{Host}/cover/{song["titleID"]}.png";

		static JsonNode OnAir(JsonArray songs)
		{
			var now = DateTimeOffset.Now.ToUnixTimeSeconds();
			return Rotation(songs, now - 3600).TakeWhile(s => s.Item2 <= now).Last().Item1;
		}
	}
}
