/*
 * Exercises WebEcsBase, the agent's shared base, through the files it leaves in the workspace's
 * current directory and the keys it leaves in the registry. One group of tests covers the agent's
 * own files: the startup script it reads and deletes, the capture log, status, error, activity and
 * done files it writes, and how QuitWebAgent reports success or failure. Another group covers
 * registry settings, which are written only where their parent keys already exist. The rest covers
 * error pages seen through IeDriver against a local Site, date ranges, downloaded-file checks,
 * transmit modes and OS and IE version detection. The agent's capture writer stays open across
 * each test and is closed in Dispose.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using SHDocVw;
using WebEcs;
using Xunit;

// WebEcsBase's methods with its real files in a fresh current directory and Mono's registry
public class WebEcsBaseTests : IDisposable
{
	readonly Workspace workspace = new Workspace();
	readonly WebEcsBase agent = new WebEcsBase();

	public void Dispose()
	{
		// The capture writer is closed before the workspace is disposed, so the log is flushed and
		// released first.
		agent.XmlCaptureWriter.Close();
		workspace.Dispose();
	}

	string Capture()
	{
		return workspace.Read(WebEcsBase.WEB_ECS_CAPTURE_LOG);
	}

	string Errors()
	{
		return workspace.Read(WebEcsBase.WEB_ECS_ERROR_FILE);
	}

	// the error file's entries as "type:message"
	string[] ErrorEntries()
	{
		// Each entry pairs the digits of ErrorType with the ErrorMessage text up to the next tag,
		// HTML-decoded; for example, a login error reads "5:Login failed".
		return Regex.Matches(Errors(), "<ErrorType>(\\d+)</ErrorType>\\s*<ErrorMessage>([^<]*)<").Cast<Match>()
			.Select(m => m.Groups[1].Value + ":" + WebUtility.HtmlDecode(m.Groups[2].Value)).ToArray();
	}

	[Fact]
	public void StartupScriptFillsTheFieldsAndIsDeleted()
	{
		File.WriteAllText(WebEcsBase.WEB_ECS_STARTUP_SCRIPT, "<?xml version=\"1.0\"?>\n<WebEcsInfo>\n  <Login>clerk</Login>\n  <Password>pw</Password>\n"
			+ "  <NewPassword>pw2</NewPassword>\n  <SubmitterId>S-1</SubmitterId>\n  <RunMode>1</RunMode>\n  <TransmitMode>2</TransmitMode>\n"
			+ "  <FileTypes>.835</FileTypes>\n  <FileTypes>.997</FileTypes>\n  <DownloadFrom>01012024</DownloadFrom>\n"
			+ "  <DownloadThru>01052024</DownloadThru>\n  <IeVersion>9</IeVersion>\n</WebEcsInfo>\n");
		// Each child element fills its matching field, and the repeated FileTypes elements are
		// collected in order.
		agent.LoadStartupScript();

		Assert.Equal(new[] { "clerk", "pw", "pw2", "S-1", "1", "2", "01012024", "01052024" },
			new[] { agent.sUsername, agent.sPassword, agent.sNewPassword, agent.sSubmitterId, agent.sRunMode, agent.sTransmitMode, agent.sDownloadFrom, agent.sDownloadThru });
		Assert.Equal(new ArrayList { ".835", ".997" }, agent.alFileTypes);
		Assert.Equal(9, agent.IeVersion);
		// Loading deletes the script, so the second load below finds nothing and only logs that
		// the script is missing.
		Assert.False(File.Exists(WebEcsBase.WEB_ECS_STARTUP_SCRIPT));

		agent.LoadStartupScript();
		Assert.Contains("] Agent startup script not found</LogMessage>", Capture());
	}

	[Fact]
	public void AgentFilesAreWrittenAndAppended()
	{
		agent.WriteCaptureFile("Indented", 1);
		agent.WriteCaptureFile("Plain entry", 3);
		agent.WriteCaptureFile("Regular", 0);
		// Modes 1 and 0 prefix the entry with a bracketed stamp, while mode 3 writes the text
		// alone.
		Assert.Matches(@"^<LogMessage>\[[^\]]+\] Indented</LogMessage>\s*\n<LogMessage>Plain entry</LogMessage>\s*\n<LogMessage>\[[^\]]+\] Regular</LogMessage>$", Capture());

		agent.WriteStatusFile(agent.WEB_ECS_TRACKING_NUMBER, "T-1");
		agent.WriteStatusFile(agent.WEB_ECS_PASSWORD_CHANGE, "done");
		// Each StatusEntry holds one child element whose text is the value, so the two entries are
		// read back in the order they were written.
		Assert.Equal(new[] { "T-1", "done" }, Regex.Matches(workspace.Read(WebEcsBase.WEB_ECS_STATUS_FILE), "<StatusEntry>\\s*<\\w+>([^<]*)<").Cast<Match>().Select(m => m.Groups[1].Value));

		agent.WriteErrorFile("Login failed", agent.USER_LOGIN_ERROR);
		agent.WriteExceptionError("Upload", new InvalidOperationException("no file"));
		// A login error has type 5; WriteExceptionError uses type 9 and the form "Exception Error:
		// <where>! <exception message>", and it also copies that text into the capture log.
		Assert.Equal(new[] { "5:Login failed", "9:Exception Error: Upload! no file" }, ErrorEntries());
		Assert.Contains("<LogMessage>Exception Error: Upload! no file</LogMessage>", Capture());

		agent.WriteActivityFile("Logging in");
		agent.WriteActivityFile("Uploading");
		Assert.Contains(">Logging in<", workspace.Read(WebEcsBase.WEB_ECS_ACTIVITY_FILE));
		Assert.DoesNotContain("Uploading", workspace.Read(WebEcsBase.WEB_ECS_ACTIVITY_FILE));
		// The activity file keeps only the first message, while every message updates
		// sLastActivityMessage.
		Assert.Equal("Uploading", agent.sLastActivityMessage);

		agent.WriteCaptureFile("Closing", 2);
		// Mode 2 closes the capture log, so any later write to it throws.
		Assert.ThrowsAny<Exception>(() => agent.WriteCaptureFile("After close", 0));
		// The done file does not depend on the capture log and is still written after it is
		// closed.
		agent.WriteDoneFile();
		Assert.Equal("Done", workspace.Read(WebEcsBase.WEB_ECS_DONE_FILE));
	}

	[Fact]
	public void QuitWebAgentReportsSuccessOrFailureByTheErrorFile()
	{
		agent.QuitWebAgent("Claims");
		Assert.Contains("] Claims Web Agent Finished Successfully</LogMessage>", Capture());
		Assert.Equal("Done", workspace.Read(WebEcsBase.WEB_ECS_DONE_FILE));

		// A nested Workspace gives a second fresh directory; files are read there by relative
		// path, since workspace.Read points at the outer folder.
		using (new Workspace())
		{
			WebEcsBase failed = new WebEcsBase();
			failed.WriteErrorFile("Website down", failed.WEBSITE_ERROR);
			failed.QuitWebAgent("Claims");
			Assert.Contains("] Claims Web Agent Did NOT Finish Successfully</LogMessage>", File.ReadAllText(WebEcsBase.WEB_ECS_CAPTURE_LOG));
			// The done file is written even when the run is reported as failed.
			Assert.True(File.Exists(WebEcsBase.WEB_ECS_DONE_FILE));
		}
	}

	const string IE_KEY = @"Software\Microsoft\Internet Explorer";
	const string SETTINGS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
	const string ATTACHMENT_KEY = @"Software\Microsoft\Windows\Shell\AttachmentExecute\{0002DF01-0000-0000-C000-000000000046}";
	const string NDISWAN_KEY = @"SYSTEM\CurrentControlSet\Services\NdisWan\Parameters";
	const string PERF_KEY = @"SYSTEM\CurrentControlSet\Services\PerfProc\Performance";

	/// <summary>
	/// Missing keys are ignored, so setup can clear keys whether or not an earlier run created
	/// them.
	/// </summary>
	static void Remove(RegistryKey root, params string[] keys)
	{
		foreach (string key in keys)
		{
			root.DeleteSubKeyTree(key, false);
		}
	}

	static object Value(RegistryKey root, string key, string name)
	{
		using (RegistryKey opened = root.OpenSubKey(key))
		{
			// Yields null both when the key is missing and when the value is absent.
			return opened == null ? null : opened.GetValue(name);
		}
	}

	static void Set(RegistryKey root, string key, string name, object value)
	{
		using (RegistryKey created = root.CreateSubKey(key))
		{
			// A null name creates the key alone, with no value in it.
			if (name != null) created.SetValue(name, value);
		}
	}

	[Fact]
	public void RegistrySettingsAreWrittenWhereTheirKeysArePresent()
	{
		// Every target is cleared first, and each parent key that makes a setting take effect is
		// then created.
		Remove(Registry.ClassesRoot, ".zz835");
		Remove(Registry.LocalMachine, @"Software\Classes\.zz835", NDISWAN_KEY);
		Remove(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\example.test");
		// This value must be gone after CheckAttachmentExecuteRegistry runs.
		Set(Registry.CurrentUser, ATTACHMENT_KEY, "WordPad.Document.1", "");
		Set(Registry.CurrentUser, IE_KEY + @"\New Windows\Allow", null, null);
		Set(Registry.CurrentUser, SETTINGS_KEY + @"\Zones\2", null, null);
		Set(Registry.LocalMachine, NDISWAN_KEY, null, null);
		Set(Registry.LocalMachine, PERF_KEY, "Disable Performance Counters", 1);

		// ".never" is expected to stay unregistered, and the null entry must not lead to an error
		// file.
		agent.AddDownloadFileTypesToRegistry(new[] { ".zz835", null, ".never" });
		agent.CheckAttachmentExecuteRegistry();
		agent.SetDownloadDirectoryInRegistry("/tmp/claims");
		agent.SetWebsiteAsTrustedSiteInRegistry("claims", "example.test");
		agent.SetUrlAsAllowedSiteInRegistry("https://claims.example.test");
		agent.EnableIeProxySettingsInRegistry();
		agent.SetOptimalMtuForVpnPptpInRegistry();
		agent.SetSyncMode5InRegistry();
		agent.DisableIePopupBlocker();
		agent.EnableProcessPerformanceCounter();

		Assert.Equal("WordPad.Document.1", Value(Registry.ClassesRoot, ".zz835", ""));
		// The extension is registered with the same default value both under ClassesRoot and under
		// LocalMachine's Software\Classes.
		Assert.Equal("WordPad.Document.1", Value(Registry.LocalMachine, @"Software\Classes\.zz835", ""));
		Assert.Null(Value(Registry.ClassesRoot, ".never", ""));
		Assert.Null(Value(Registry.CurrentUser, ATTACHMENT_KEY, "WordPad.Document.1"));
		Assert.Equal("/tmp/claims", Value(Registry.CurrentUser, IE_KEY, "Download Directory"));
		// The domain key gets a "claims" subkey whose "https" value is 2.
		Assert.Equal(2, Value(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\ZoneMap\Domains\example.test\claims", "https"));
		// The URL itself becomes the value name under the New Windows\Allow key.
		Assert.Equal(0, Value(Registry.CurrentUser, IE_KEY + @"\New Windows\Allow", "https://claims.example.test"));
		Assert.Equal(1, Value(Registry.CurrentUser, SETTINGS_KEY, "ProxyHttp1.1"));
		Assert.Equal(new object[] { 33, 1480, 2048 }, new[] { "PPPProtocolType", "ProtocolMTU", "ProtocolType" }.Select(n => Value(Registry.LocalMachine, NDISWAN_KEY + @"\Protocols\0", n)));
		Assert.Equal(4, Value(Registry.CurrentUser, SETTINGS_KEY, "SyncMode5"));
		Assert.Equal(3, Value(Registry.CurrentUser, SETTINGS_KEY + @"\Zones\2", "1809"));
		Assert.Equal(0, Value(Registry.LocalMachine, PERF_KEY, "Disable Performance Counters"));
		// None of the calls above may record an error.
		Assert.False(File.Exists(WebEcsBase.WEB_ECS_ERROR_FILE));
	}

	[Fact]
	public void RegistrySettingsAreLeftAloneWhereTheirKeysAreAbsent()
	{
		Remove(Registry.ClassesRoot, ".zz997");
		Remove(Registry.CurrentUser, IE_KEY, ATTACHMENT_KEY, SETTINGS_KEY);
		Remove(Registry.LocalMachine, NDISWAN_KEY);
		Remove(Registry.LocalMachine, PERF_KEY);
		// The performance key exists here but lacks the value the agent changes, so the assertion
		// below checks that the agent does not add it.
		Set(Registry.LocalMachine, PERF_KEY, "Other", 1);

		// from Vista on, file types are not registered
		agent.eOsVersion = WebEcsBase.WindowsOsVersions.WindowsVista;
		agent.AddDownloadFileTypesToRegistry(new[] { ".zz997" });
		agent.CheckAttachmentExecuteRegistry();
		agent.SetUrlAsAllowedSiteInRegistry("https://claims.example.test");
		agent.EnableIeProxySettingsInRegistry();
		agent.SetOptimalMtuForVpnPptpInRegistry();
		agent.SetSyncMode5InRegistry();
		agent.DisableIePopupBlocker();
		agent.EnableProcessPerformanceCounter();
		Assert.False(File.Exists(WebEcsBase.WEB_ECS_ERROR_FILE));

		Assert.Null(Registry.ClassesRoot.OpenSubKey(".zz997"));
		Assert.Null(Registry.CurrentUser.OpenSubKey(IE_KEY));
		Assert.Null(Registry.CurrentUser.OpenSubKey(SETTINGS_KEY));
		Assert.Null(Registry.LocalMachine.OpenSubKey(NDISWAN_KEY));
		// Each setting is skipped when its key is absent: none of these keys or values are
		// created.
		Assert.Null(Value(Registry.LocalMachine, PERF_KEY, "Disable Performance Counters"));

		// the download directory needs IE's key: its absence is an exception error
		agent.SetDownloadDirectoryInRegistry("/tmp/claims");
		Assert.Contains("<ErrorType>9</ErrorType>", Errors());
		Assert.Contains("Exception Error: Cannot set download directory in Windows registry!", Errors());
	}

	[Fact]
	public void ErrorPagesOfTheWebsiteAreSeen()
	{
		using (Site site = new Site())
		{
			site.Page("/ok", "<html><body>Welcome</body></html>");
			site.Page("/cert", "<html><body><h1>There is a problem with this website's security certificate.</h1></body></html>");
			// This page is served with status 503.
			site.Page("/proxy", "<html><body><h2>ERROR</h2><p>The requested URL could not be retrieved</p></body></html>", 503);
			IeDriver ie = new IeDriver();
			ie.InitializeCaptureLog(agent.XmlCaptureWriter);

			ie.NavigateToUrl(site.Url + "ok", true);
			Assert.False(agent.CheckForIe7SecurityCertificateError(ie));
			Assert.False(agent.CheckForUrlNotRetrievedError(ie, site.Url + "ok"));
			Assert.False(File.Exists(WebEcsBase.WEB_ECS_ERROR_FILE));
			// The OK page causes no error, and its activity message is the first one, so it is the
			// one kept in the activity file.
			Assert.Contains(">The URL was retrieved<", workspace.Read(WebEcsBase.WEB_ECS_ACTIVITY_FILE));

			ie.NavigateToUrl(site.Url + "cert", true);
			Assert.True(agent.CheckForIe7SecurityCertificateError(ie));
			ie.NavigateToUrl(site.Url + "proxy", true);
			Assert.True(agent.CheckForUrlNotRetrievedError(ie, site.Url + "proxy"));
			ie.Quit();

			// Both page errors are recorded as type 3, and the proxy error names the URL that
			// failed.
			Assert.Equal(new[] { "3:The website's security certificate could not be verified!", "3:Cannot access '" + site.Url + "proxy' !" }, ErrorEntries());
		}
	}

	[Fact]
	public void FolderIsEmptiedAndDateRangesAreGenerated()
	{
		Directory.CreateDirectory("downloads");
		File.WriteAllText("downloads/a.835", "a");
		File.WriteAllText("downloads/b.835", "b");
		Assert.True(agent.EmptyFolderOfAllFiles("downloads"));
		Assert.Empty(Directory.GetFiles("downloads"));
		Assert.False(agent.EmptyFolderOfAllFiles("missing"));
		// A missing folder returns false and records an exception error rather than throwing.
		Assert.Contains("Exception Error: EmptyFolderOfAllFiles() failed!", Errors());

		ArrayList dates = new ArrayList();
		agent.GenerateDownloadDateRange("01302024", "02012024", dates, 0);
		// Dates are read as MMddyyyy and both ends are included; format 0 drops leading zeros, so
		// "01302024" to "02012024" gives three dates across the month end.
		Assert.Equal(new ArrayList { "1/30/2024", "1/31/2024", "2/1/2024" }, dates);
		agent.GenerateDownloadDateRange("01302024", "01312024", dates = new ArrayList(), 1);
		// Format 1 keeps leading zeros and uses dashes with a four-digit year.
		Assert.Equal(new ArrayList { "01-30-2024", "01-31-2024" }, dates);
		agent.GenerateDownloadDateRange("11302024", "12012024", dates = new ArrayList(), 3);
		// Format 3 writes a two-digit year.
		Assert.Equal(new ArrayList { "11-30-24", "11-31-24", "12-01-24" }, dates);

		// the range wraps into the next year
		agent.GenerateDownloadDateRange("12302024", "01022025", dates = new ArrayList(), 2);
		// Format 2 puts the year first.
		Assert.Equal(new ArrayList { "2024/12/30", "2024/12/31", "2025/01/01", "2025/01/02" }, dates);
	}

	[Fact]
	public void DownloadedFileIsFoundByPrefixCountOrMatch()
	{
		Directory.CreateDirectory("downloads");
		File.WriteAllText("downloads/claims_2024.835", "x");

		Assert.True(agent.CheckIfFileDownloaded("downloads", "claims"));
		Assert.False(agent.CheckIfFileDownloaded("downloads", "remit"));
		Assert.True(agent.CheckIfFileDownloaded("downloads", 0));
		// With one file in the folder, a count of 0 gives true and a count of 1 gives false, so
		// the result is true only while the file count is greater than the given number.
		Assert.False(agent.CheckIfFileDownloaded("downloads", 1));
		Assert.True(agent.CheckIfFileDownloaded("downloads", "claims", "zzz"));
		Assert.True(agent.CheckIfFileDownloaded("downloads", "remit", "2024"));
		// The three-argument form is true when either the prefix or the second string matches
		// "claims_2024.835".
		Assert.False(agent.CheckIfFileDownloaded("downloads", "remit", "2023"));
	}

	[Fact]
	public void SettingsComeFromFilesTransmitModeAndIeVersion()
	{
		IeDriver ie = new IeDriver();
		// Finds the driver's browser among the open shell windows by its window handle and reads
		// whether it is shown.
		Func<bool> visible = () => new ShellWindowsClass().Cast<InternetExplorer>().Single(w => w.HWND == ie.GetIeHandle()).Visible;
		Assert.False(agent.CheckIfUsingViewMode());
		Assert.False(agent.CheckForWebEcsDeveloperTestFile());
		File.WriteAllText("c:\\norrimex\\ccsdebugecs.ccs", "");
		File.WriteAllText("c:\\norrimex\\ecs\\WebEcsDeveloperTest.ccs", "");
		// Creating the two marker files turns both checks on.
		Assert.True(agent.CheckIfUsingViewMode());
		Assert.True(agent.CheckForWebEcsDeveloperTestFile());
		Assert.Contains("] Developer test file seen</LogMessage>", Capture());
		agent.CheckIfAndMakeIeVisible(ie);
		Assert.True(visible());
		File.Delete("c:\\norrimex\\ccsdebugecs.ccs");
		agent.CheckIfAndMakeIeVisible(ie);
		// The browser is shown only while the view-mode file exists; once that file is deleted,
		// the same call hides it.
		Assert.False(visible());
		ie.Quit();

		Assert.Equal(new[] { true, true, false, false }, new[] { "0", "1", "2", "4" }.Select(agent.CheckIfDoingUpload));
		Assert.Equal(new[] { true, false, true, false }, new[] { "0", "1", "2", "4" }.Select(agent.CheckIfDoingDownload));
		// Transmit mode "0" both uploads and downloads, "1" only uploads, "2" only downloads, and
		// only "4" does remittance.
		Assert.Equal(new[] { false, false, false, true }, new[] { "0", "1", "2", "4" }.Select(agent.CheckIfDoingRemittance));
		agent.IeVersion = 8;
		Assert.False(agent.CheckIfUsingWebBrowser());
		agent.IeVersion = 9;
		// The web browser path is used from IE version 9 on, but not for 8.
		Assert.True(agent.CheckIfUsingWebBrowser());
	}

	[Fact]
	public void Running64BitComesFromTheNativeSystemInfo()
	{
		Process uname = Process.Start(new ProcessStartInfo("uname", "-m") { UseShellExecute = false, RedirectStandardOutput = true });
		string machine = uname.StandardOutput.ReadToEnd().Trim();
		uname.WaitForExit();

		// The agent's answer must agree with the machine name that uname reports, and only x86_64
		// counts as 64-bit.
		Assert.Equal(machine == "x86_64", agent.CheckIfRunning64Bit());
	}

	[Fact]
	public void OsAndIeSpecificsAreChecked()
	{
		Assert.False(agent.InitializeOsSpecifics());
		// On this platform a fresh agent cannot identify the OS, so the call returns false and
		// logs it.
		Assert.Contains("] Could Not determine Operating System!</LogMessage>", Capture());
		Assert.False(agent.OsIsWindowsXp() || agent.OsIsWindowsVista() || agent.OsIsWindows7());
		agent.eOsVersion = WebEcsBase.WindowsOsVersions.WindowsVista;
		Assert.True(agent.OsIsWindowsVista());
		Assert.False(agent.OsIsWindows7());

		Set(Registry.LocalMachine, IE_KEY, "Version", "9.0.8112.16421");
		Assert.True(agent.InitializeIeSpecifics());
		// The major number before the first dot of the version string becomes IeVersion.
		Assert.Equal(9, agent.IeVersion);
		Assert.Contains("] Running Internet Explorer version 9</LogMessage>", Capture());

		Set(Registry.LocalMachine, IE_KEY, "Version", "5.5");
		Assert.False(agent.InitializeIeSpecifics());
		// Version 5.5 is rejected with an error of type 2.
		Assert.Contains("<ErrorType>2</ErrorType>", Errors());

		Remove(Registry.LocalMachine, IE_KEY);
		Assert.False(agent.InitializeIeSpecifics());
		// Without IE's key, the version check records an exception error and returns false.
		Assert.Contains("Exception Error: Cannot check IE version!", Errors());
	}
}
