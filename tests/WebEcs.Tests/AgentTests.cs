/*
 * Runs the built WebEcs.exe under mono in a child process against a local Site, then checks what
 * it leaves in a fresh Workspace: downloaded files and the status, error, capture log and done
 * files. xUnit creates a new instance for each test and disposes it afterwards, so each run gets
 * its own folder, site, startup script and registry keys.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using WebEcs;
using Xunit;

// The agent program and its user abort, run as mono WebEcs.exe in a child process
public class AgentTests : IDisposable
{
	readonly Workspace workspace = new Workspace();
	readonly Site site = new Site();
	readonly string downloads;

	public AgentTests()
	{
		// Passed to the agent as its download folder. Main gives it to
		// SetDownloadDirectoryInRegistry, and the SHDocVw window saves any non-page response into
		// the HKCU Internet Explorer "Download Directory" folder.
		downloads = Path.Combine(workspace.Folder, "downloads");
		Directory.CreateDirectory(downloads);
		// what IE's installation writes
		Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Internet Explorer").Close();
		using (RegistryKey ie = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Internet Explorer"))
		{
			ie.SetValue("Version", "9.0.8112.16421");
		}
		site.Page("/claims", "<html><head><title>Claims</title></head><body><a href='/files/remit1.835'>remit1.835</a>"
			+ " <a href='/files/notes.txt'>notes.txt</a> <a href='/files/remit2.835'>remit2.835</a></body></html>");
		// Written relative to the current directory, which Workspace has set to its folder and
		// which RunAgent also gives the child. Only .835 is listed, so notes.txt on the page must
		// not be fetched.
		File.WriteAllText(WebEcsBase.WEB_ECS_STARTUP_SCRIPT, "<?xml version=\"1.0\"?>\n<WebEcsInfo>\n  <Login>clerk</Login>\n  <Password>pw</Password>\n"
			+ "  <TransmitMode>2</TransmitMode>\n  <FileTypes>.835</FileTypes>\n</WebEcsInfo>\n");
	}

	public void Dispose()
	{
		site.Dispose();
		workspace.Dispose();
	}

	int RunAgent(string url)
	{
		// The URL goes unquoted and the download folder quoted, because the temporary path may
		// hold spaces.
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebEcs.exe") + "\" " + url + " \"" + downloads + "\"");
		start.WorkingDirectory = workspace.Folder;
		start.UseShellExecute = false;
		using (Process agent = Process.Start(start))
		{
			// The agent reports failures in its files, not in its exit code, so the error and
			// abort tests expect 0 as well. A run longer than two minutes fails the test.
			Assert.True(agent.WaitForExit(120000));
			return agent.ExitCode;
		}
	}

	[Fact]
	public void AgentDownloadsTheScriptsFileTypesAndReportsThem()
	{
		Assert.Equal(0, RunAgent(site.Url + "claims"));

		string[] files = Array.ConvertAll(Directory.GetFiles(downloads), Path.GetFileName);
		Array.Sort(files);
		Assert.Equal(new[] { "remit1.835", "remit2.835" }, files);
		string status = workspace.Read(WebEcsBase.WEB_ECS_STATUS_FILE);
		Assert.Contains("<FileDownloaded>remit1.835</FileDownloaded>", status);
		Assert.Contains("<FileDownloaded>remit2.835</FileDownloaded>", status);
		Assert.False(File.Exists(Path.Combine(workspace.Folder, WebEcsBase.WEB_ECS_ERROR_FILE)));
		Assert.Contains("Web ECS Web Agent Finished Successfully", workspace.Read(WebEcsBase.WEB_ECS_CAPTURE_LOG));
		Assert.Equal("Done", workspace.Read(WebEcsBase.WEB_ECS_DONE_FILE));
	}

	[Fact]
	public void AgentReportsAWebsiteThatCannotBeReached()
	{
		// Closing the listener before the run makes the agent's first navigation fail.
		site.Dispose();
		Assert.Equal(0, RunAgent(site.Url + "claims"));

		Assert.Contains("<ErrorType>3</ErrorType>", workspace.Read(WebEcsBase.WEB_ECS_ERROR_FILE));
		Assert.Equal("Done", workspace.Read(WebEcsBase.WEB_ECS_DONE_FILE));
		Assert.Empty(Directory.GetFiles(downloads));
	}

	[Fact]
	public void UserAbortEndsTheAgentWithItsErrorAndDoneFile()
	{
		// The abort file exists before the agent starts. Its user-abort check therefore ends the
		// run before the second .835 link is fetched.
		File.WriteAllText(Path.Combine(workspace.Folder, WebEcsBase.WEB_ECS_ABORT_FILE), "");
		Assert.Equal(0, RunAgent(site.Url + "claims"));

		Assert.Contains("<ErrorType>10</ErrorType>", workspace.Read(WebEcsBase.WEB_ECS_ERROR_FILE));
		Assert.Contains("Aborting Web ECS Agent!", workspace.Read(WebEcsBase.WEB_ECS_CAPTURE_LOG));
		Assert.Equal("Done", workspace.Read(WebEcsBase.WEB_ECS_DONE_FILE));
		Assert.Empty(site.Requests("GET /files/remit2.835"));
	}
}
