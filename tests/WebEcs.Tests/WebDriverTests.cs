/*
 * Exercises WebDriver against a local Site and a fresh Workspace folder. Internet Explorer popups
 * are opened with IeDriver, then found, read into text files and closed by title; files are
 * downloaded and uploaded; length-prefixed Base64 data is deserialized; and the driver's log and
 * activity file are checked. xUnit builds a new instance for each test, so every test gets its own
 * site, folder and driver, and Dispose releases them afterwards.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Xml;
using WebEcs;
using Xunit;

// WebDriver's methods that run outside Windows; its WebBrowser control needs an X display
public class WebDriverTests : IDisposable
{
	readonly Workspace workspace = new Workspace();
	readonly Site site = new Site();
	readonly WebDriver web = new WebDriver();

	public void Dispose()
	{
		site.Dispose();
		workspace.Dispose();
	}

	[Fact]
	public void OtherIeWindowsAreFoundByTitleReadAndClosed()
	{
		site.Page("/notice", "<html><head><title>Claim Notice</title></head><body>Batch accepted</body></html>");
		IeDriver popup = new IeDriver();
		popup.InitializeCaptureLog(new XmlTextWriter(new StringWriter()));
		Assert.True(popup.NavigateToUrl(site.Url + "notice", true));

		// The title lookup ignores case, so a lowercase title still finds the popup, and the
		// browser it returns must have the popup's window handle.
		Assert.Equal(popup.GetIeHandle(), web.GetIeBrowserInterfaceByTitle("claim notice").HWND);
		Assert.True(web.CreateTextFileFromNewIeWindow("Claim Notice", "notice.txt"));
		Assert.Equal("Batch accepted", workspace.Read("notice.txt"));
		// Reading the window into a file also closes it, so the same title is no longer found and
		// a second read returns false.
		Assert.Null(web.GetIeBrowserInterfaceByTitle("Claim Notice"));
		Assert.False(web.CreateTextFileFromNewIeWindow("Claim Notice", "again.txt"));

		popup = new IeDriver();
		popup.InitializeCaptureLog(new XmlTextWriter(new StringWriter()));
		popup.NavigateToUrl(site.Url + "notice", true);
		// "Notice" is only part of the new popup's title; the first call closes the window, so the
		// second call finds nothing.
		Assert.True(web.CheckForAndCloseNewIeWindow("Notice"));
		Assert.False(web.CheckForAndCloseNewIeWindow("Notice"));
	}

	[Fact]
	public void FilesAreUploadedAndDownloadedWithAndWithoutCredentials()
	{
		site.Page("/upload", "<html><body>ok</body></html>");
		web.DownloadFile(site.Url + "files/a.835", "a.835");
		Assert.Equal("contents of /files/a.835 ", workspace.Read("a.835"));

		web.DownloadFile(site.Url + "secure/b.835", "b.835", "clerk", "pw");
		// The expected text carries the Basic credential built from "clerk:pw" in Base64, so the
		// download must send the user name and password.
		Assert.Equal("contents of /secure/b.835 Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("clerk:pw")), workspace.Read("b.835"));

		web.DownloadFileAlternate(site.Url + "files/c.835", Path.Combine(workspace.Folder, "c.835"));
		Assert.Equal("contents of /files/c.835 ", workspace.Read("c.835"));

		web.UploadFile(site.Url + "upload", Path.Combine(workspace.Folder, "a.835"));
		Assert.Contains("contents of /files/a.835", Assert.Single(site.Requests("POST /upload")));
	}

	[Fact]
	public void Base64OfBinaryFormatterDataIsDeserializedToItsLength()
	{
		MemoryStream data = new MemoryStream();
		new BinaryFormatter().Serialize(data, new ArrayList { "837", 5 });
		long length = data.Length;
		// Three bytes are appended after the serialized list; the length before the colon is
		// expected to keep them out of the result.
		data.Write(new byte[] { 1, 2, 3 }, 0, 3);

		ArrayList result = (ArrayList)WebDriver.DeserializeBase64(length + ":" + Convert.ToBase64String(data.ToArray()));
		Assert.Equal(new ArrayList { "837", 5 }, result);
	}

	[Fact]
	public void DriverLogNeedsAWriterAndActivityFileIsWrittenOnce()
	{
		// No writer has been set yet, and the call must not throw.
		web.WriteCaptureLogMessage("not written anywhere", 0);
		XmlTextWriter log = new XmlTextWriter(Path.Combine(workspace.Folder, "driver.log"), null);
		web.InitializeCaptureLog(log);
		web.WriteCaptureLogMessage("Logging in", 0);
		web.WriteActivityFile("first");
		web.WriteActivityFile("second");
		log.Close();

		Assert.Matches(@"^<IedMessage>\[[^\]]+\] Logging in</IedMessage>$", workspace.Read("driver.log"));
		// Only the first activity message reaches the activity file; the second is not written.
		Assert.Equal("<ActMessage>first</ActMessage>", workspace.Read(WebEcsBase.WEB_ECS_ACTIVITY_FILE));
	}

	[Fact]
	public void DocumentFromAWindowHandleNeedsWindowsAndIsLoggedAsMissing()
	{
		StringWriter text = new StringWriter();
		web.InitializeCaptureLog(new XmlTextWriter(text));
		Assert.Null(web.GetIeDocumentFromHwnd(IntPtr.Zero));
		// A zero handle yields null without writing anything to the log.
		Assert.Equal("", text.ToString());

		Assert.Null(web.GetIeDocumentFromHwnd(new IntPtr(0x10010)));
		Assert.Contains("GetIeDocumentFromHwnd() ", text.ToString());
		// When no document is found for the handle, these two calls are expected to throw
		// NullReferenceException.
		Assert.Throws<NullReferenceException>(() => web.GetInnerHtmlFromHwnd(new IntPtr(0x10010)));
		Assert.Throws<NullReferenceException>(() => web.ClickActiveElementFromHwnd(new IntPtr(0x10010)));
	}
}
