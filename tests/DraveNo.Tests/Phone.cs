using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;

namespace DraveNo.Tests
{
	/// <summary>Runs the app as a user does: the device (the README's start) as a child process with its own data folder.</summary>
	public static class Phone
	{
		public static string NewData() => Directory.CreateTempSubdirectory("phone-").FullName;

		/// <summary>Runs the commands, one a line, and returns what the device printed.</summary>
		public static string Run(string data, string commands, params string[] options)
		{
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
			start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Device.dll"));
			start.ArgumentList.Add("--data");
			start.ArgumentList.Add(data);
			foreach (var option in options) start.ArgumentList.Add(option);
			using var device = Process.Start(start);
			var output = device.StandardOutput.ReadToEndAsync();
			device.StandardInput.Write(commands.Replace("; ", "\n") + "\nquit\n");
			device.StandardInput.Close();
			if (!device.WaitForExit(180000)) device.Kill(true);
			Xunit.Assert.DoesNotContain("until timed out", output.Result);
			return output.Result;
		}

		/// <summary>A copy of the station service's data folder, changed for one test; a given copy is changed further.</summary>
		public static string StationData(string file, Action<JsonNode> change, string copy = null)
		{
			var source = Path.Combine(AppContext.BaseDirectory, "station-data");
			if (copy == null)
			{
				copy = Directory.CreateTempSubdirectory("station-").FullName;
				foreach (var path in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
				{
					var target = Path.Combine(copy, Path.GetRelativePath(source, path));
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					File.Copy(path, target);
				}
			}
			var json = JsonNode.Parse(File.ReadAllText(Path.Combine(copy, file)));
			change(json);
			File.WriteAllText(Path.Combine(copy, file), json.ToJsonString());
			return copy;
		}
	}
}
