using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using RENVIRA;
using Xunit;

public class ServerStandIn : IDisposable
{
	public readonly string Received = Directory.CreateTempSubdirectory().FullName;
	Process process;

	public ServerStandIn() { Start(); }

	public void Start()
	{
		process = SessionTests.Launch("WELVANOServer.dll " + Received, Received);
		process.StandardOutput.ReadLine();
	}

	public void Dispose() { process.Kill(); }
}

public class SessionTests : IClassFixture<ServerStandIn>
{
	/// <summary>
	/// Types the address, confirms it, starts a new data file and records; wait 1 holds back the
	/// next line for a second of frames.
	/// </summary>
	const string Record = "type 127.0.0.1\nDone\nNew\nStart\nwait 1\n";
	readonly ServerStandIn server;

	public SessionTests(ServerStandIn server) { this.server = server; }

	public static Process Launch(string arguments, string folder)
	{
		// AppContext.BaseDirectory ends with a separator, so the first word of arguments names a
		// dll beside the tests; folder becomes the working directory, under which PersistentData
		// lands.
		var start = new ProcessStartInfo("dotnet", AppContext.BaseDirectory + arguments)
			{ WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true };
		return Process.Start(start);
	}

	static string NewFolder() { return Directory.CreateTempSubdirectory().FullName; }

	// Runs the example in folder with the input lines; onLine sees each line it prints.
	static string Run(string input, string folder, string arguments = "", Action<string> onLine = null)
	{
		var example = Launch("example.dll " + arguments, folder);
		var output = "";
		example.OutputDataReceived += (sender, line) => { output += line.Data + "\n"; onLine?.Invoke(line.Data); };
		example.BeginOutputReadLine();
		example.StandardInput.Write(input);
		example.StandardInput.Close();
		var quit = example.WaitForExit(60000);
		if (!quit) example.Kill();
		// The second, untimed wait lets the asynchronous output handlers finish, so output is
		// complete before it is checked.
		example.WaitForExit();
		Assert.True(quit, "the example did not quit:\n" + output);
		Assert.DoesNotContain("Exception", output);
		return output;
	}

	string Uploaded(string output)
	{
		var name = Regex.Match(output, @"Data sent: \S+/Upload/(\S+)").Groups[1].Value;
		using (var zip = ZipFile.OpenRead(Path.Combine(server.Received, name)))
			return string.Concat(zip.Entries.Select(e => "== " + e.FullName + "\n" + new StreamReader(e.Open()).ReadToEnd()));
	}

	static string DataFile(string folder) { return File.ReadAllText(folder + "/PersistentData/WELVANO/ProfileData/WELVANOData.txt"); }

	[Fact]
	public void IpConfigWindowTakesTypedIpAndShowsItOnTheNextStart()
	{
		var folder = NewFolder();
		// The leading wait lets a frame draw the empty field before the typed address is taken.
		var first = Run("wait 1\ntype 127.0.0.1\nDone\nquit\n", folder);
		Assert.StartsWith("[IP Config] WELVANO Server IP:  [] (Test) (Done) (Cancel)\n[IP Config] WELVANO Server IP:  [127.0.0.1] (Test) (Done) (Cancel)\n", first);
		Assert.StartsWith("[IP Config] WELVANO Server IP:  [127.0.0.1] (Test) (Done) (Cancel)\n", Run("quit\n", folder));
	}

	[Fact]
	public void TestRunsTheLuaTestThroughTheLuaState()
	{
		Assert.Contains("Lua test is succeed.", Run("Test\nquit\n", NewFolder()));
	}

	[Fact]
	public void NonDevelopmentBuildOffersNonDevInsteadOfDone()
	{
		var output = Run("Non-Dev\nquit\n", NewFolder(), "non-dev");
		Assert.Contains("[IP Config] WELVANO Server IP:  [] (Test) (Non-Dev) (Cancel)", output);
		Assert.Contains("This is not development build.", output);
	}

	[Fact]
	public void CancelRemovesTheWindow()
	{
		Assert.Contains("[IP Config] closed", Run("Cancel\nwait 1\nquit\n", NewFolder()));
	}

	[Fact]
	public void DoneDownloadsTheCoreAndFailsWhereNoServerAnswers()
	{
		var folder = NewFolder();
		var output = Run("type 127.0.0.2\nDone\nwait 2\ntype 127.0.0.1\nDone\nwait 1\nquit\n", folder);
		Assert.Matches("Error: error: .*\n\\[IP Config\\] WELVANO Server IP:  \\[127.0.0.1\\]", output);
		Assert.Contains("[WELVANO Tool] Plugins version : 1.3.0 (Continue) (New)", output);
		Assert.True(File.Exists(folder + "/PersistentData/WELVANO/Script/LuaFiles/Behaviour.lua"));
	}

	[Fact]
	public void ContinueAppendsToTheDataFileAndNewStartsItAgain()
	{
		var folder = NewFolder();
		Run(Record + "quit\n", folder);
		Run("Done\nContinue\nStart\nwait 1\nquit\n", folder);
		Assert.Equal(2, Regex.Matches(DataFile(folder), "server 127.0.0.1").Count);
		Run(Record + "quit\n", folder);
		Assert.Single(Regex.Matches(DataFile(folder), "server 127.0.0.1"));
	}

	[Fact]
	public void StartFailsWhenNoServerAnswers()
	{
		var folder = NewFolder();
		var output = Run("type 127.0.0.1\nDone\nNew\nwait 2\nStart\nwait 1\nquit\n", folder, "",
			line => { if (line?.Contains("(Continue) (New)") == true) server.Dispose(); });
		server.Start();
		Assert.Contains("TestInit failed, so switch failed!", output);
		Assert.False(File.Exists(folder + "/PersistentData/WELVANO/ProfileData/WELVANOData.txt"));
	}

	[Fact]
	public void LiteUploadsTheRecordedSessionAndQuits()
	{
		var folder = NewFolder();
		var output = Run(Record + "level 2\nwait 2\ntouch 3\nwait 6\nCancel\nwait 6\nLite\n", folder);
		Assert.Equal(3, Regex.Matches(output, @"\[WELVANO Tool\] closed").Count);
		Assert.Equal(2, Regex.Matches(output, @"\(Lite\) \(Pro\) \(Cancel\)").Count);
		var data = Uploaded(output);
		Assert.StartsWith("== WELVANOData.txt\nconfig ServerName=WELVANO stand-in\nconfig UploadPort=8081\nserver 127.0.0.1\nframe ", data);
		foreach (var line in new[] { "push Game.Update\nvalue score INT ", "value frameTime FLOAT 0.", "value evenFrame BOOL true\nvector position ",
			".0 1.0 2.0\npop Game.Update\n", "value level2Score INT ", "level 2\n", "log Log Level 2 loaded\n", "register Time.deltaTime FLOAT 0.0" })
			Assert.Contains(line, data);
		// Level 2 loads before at least 14 seconds of waiting (2 + 6 + 6), so at an interval of 1
		// more than five registered reads is a loose bound.
		Assert.True(Regex.Matches(data, "register game.score INT").Count > 5);
		// An empty value name, as logged before any level loads, must leave no record.
		Assert.DoesNotContain("value  INT", data);
		Assert.False(Directory.Exists(folder + "/PersistentData/WELVANO/ProfileData"));
	}

	[Fact]
	public void ProDataThatFailedToUploadIsSentOnTheNextStart()
	{
		var folder = NewFolder();
		var zip = folder + "/PersistentData/WELVANO/AppleAppData.zip";
		Assert.Contains("Send data failed", Run(Record + "touch 3\nwait 6\ntype 127.0.0.2\nPro\n", folder));
		Assert.True(File.Exists(zip));
		var data = Uploaded(Run("Done\nSend Last Data\n", folder));
		Assert.Contains("== pro\n", data);
		Assert.Contains("server 127.0.0.1\nframe ", data);
		Assert.False(File.Exists(zip));
	}

	[Fact]
	public void DeleteLastDataGoesOnToContinueAndNew()
	{
		var folder = NewFolder();
		Directory.CreateDirectory(folder + "/PersistentData/WELVANO");
		File.WriteAllText(folder + "/PersistentData/WELVANO/AppleAppData.zip", "");
		var output = Run("type 127.0.0.1\nDone\nDelete Last Data\nwait 1\nquit\n", folder);
		Assert.Contains("(Send Last Data) (Delete Last Data)", output);
		Assert.Contains("(Continue) (New)", output);
		Assert.False(File.Exists(folder + "/PersistentData/WELVANO/AppleAppData.zip"));
	}

	[Fact]
	public void RegisterValueRefusesMissingAndUnsupportedMembers()
	{
		Assert.False(new RegisterValue().Init(null, typeof(UnityEngine.Time), "missing", null, 1));
		// persistentDataPath exists but is a string, which RegisterValue does not support.
		Assert.False(new RegisterValue().Init(null, typeof(UnityEngine.Application), "persistentDataPath", null, 1));
	}
}
