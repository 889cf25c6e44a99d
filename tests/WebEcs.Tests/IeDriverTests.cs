/*
 * Drives one IeDriver against pages served by a local Site, through the SHDocVw.InternetExplorer
 * windows, which fetch each page and parse it without a script engine. Most tests register a page,
 * open it and act on it. They then check what the driver returns, the URL the window reached, or
 * the request line and body the site recorded. Many actions navigate away from the page, so a test
 * reopens the page before each further action. The driver writes its capture log into the
 * workspace folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using SHDocVw;
using WebEcs;
using Xunit;

// IeDriver's methods against pages of a local site, on the Internet Explorer stand-in
public class IeDriverTests : IDisposable
{
	/// <summary>
	/// Declared first, so the current directory moves to the test folder before the driver or its
	/// log exists. Files the driver names relatively land there.
	/// </summary>
	readonly Workspace workspace = new Workspace();
	readonly Site site = new Site();
	readonly XmlTextWriter log;
	readonly IeDriver ie = new IeDriver();

	public IeDriverTests()
	{
		log = new XmlTextWriter(Path.Combine(workspace.Folder, "driver.log"), null);
		ie.InitializeCaptureLog(log);
	}

	/// <summary>
	/// The driver and its log are closed before the workspace deletes the folder that holds
	/// driver.log.
	/// </summary>
	public void Dispose()
	{
		ie.Quit();
		log.Close();
		site.Dispose();
		workspace.Dispose();
	}

	void Open(string path, string html)
	{
		site.Page(path, html);
		// Turns "/login" into site.Url + "login", because site.Url already ends in a slash. The
		// wait flag is off, and the page must still load.
		Assert.True(ie.NavigateToUrl(site.Url + path.Substring(1), false));
	}

	static InternetExplorer[] Windows()
	{
		// A snapshot of the open windows. A window leaves the list once Quit removes it.
		return new ShellWindowsClass().Cast<InternetExplorer>().ToArray();
	}

	[Fact]
	public void BrowserSessionNavigatesWalksHistoryAndQuits()
	{
		site.Page("/one", "<html><head><title>First page</title></head><body>one</body></html>");
		site.Page("/two", "<html><body>two</body></html>");
		Assert.True(ie.NavigateToUrl(site.Url + "one", true));
		// The title comes from the page's title element. The page at /two has none, so its
		// location name falls back to the URL.
		Assert.Equal("First page", ie.GetLocationName());

		ie.NavigateToUrl(site.Url + "two");
		ie.WaitForPageLoad();
		Assert.True(ie.WaitForPage());
		Assert.True(ie.CheckAndWaitForPageRefresh(1));
		Assert.Equal(site.Url + "two", ie.GetLocationUrl());
		Assert.Equal(site.Url + "two", ie.GetLocationName());

		Assert.True(ie.GoBack(true));
		Assert.Equal(site.Url + "one", ie.GetLocationUrl());
		Assert.True(ie.GoForward(true));
		Assert.Equal(site.Url + "two", ie.GetLocationUrl());
		ie.Stop();
		Assert.True(ie.Refresh(true));
		// Three GETs of /two: the first navigation, GoForward loading it again from history, and
		// Refresh.
		Assert.Equal(3, site.Requests("GET /two").Count);

		// with wait, the URL reached must be the one asked for
		Assert.False(ie.NavigateToUrl(site.Url + "redirect/one", true));
		Assert.Equal(site.Url + "one", ie.GetLocationUrl());

		ie.MakeVisible(true);
		// Window handles start above zero and grow for each new window, so a handle of 0 means no
		// window was found.
		Assert.NotEqual(0, ie.GetIeHandle());
		Assert.Contains(Windows(), w => w.HWND == ie.GetIeHandle() && w.Visible);
		ie.Quit();
		Assert.DoesNotContain(Windows(), w => w.HWND == ie.GetIeHandle());
	}

	[Fact]
	public void DriverLogTakesMessagesAndActivityFileIsWrittenOnce()
	{
		ie.WriteCaptureLogMessage("Logging in", 0);
		ie.WriteActivityFile("Web page loading");
		ie.WriteActivityFile("Web page not loading");

		Assert.Matches(@"<IedMessage>\[[^\]]+\] Logging in</IedMessage>", workspace.Read("driver.log"));
		// the wait timer writes from a pool thread while the caller writes too
		Parallel.For(0, 4, thread => { for (int i = 0; i < 2000; i++) ie.WriteCaptureLogMessage("entry " + thread + "-" + i, 0); });
		// 4 threads × 2000 = 8000 entries. The pattern excludes '<' inside the brackets, so an
		// entry interleaved with another would not match, and the count would drop.
		Assert.Equal(8000, Regex.Matches(workspace.Read("driver.log"), @"<IedMessage>\[[^\]<]+\] entry \d-\d+</IedMessage>").Count);
		string activity = workspace.Read(WebEcsBase.WEB_ECS_ACTIVITY_FILE);
		Assert.Contains("<ActMessage>Web page loading</ActMessage>", activity);
		// The second activity message must not reach the file.
		Assert.DoesNotContain("not loading", activity);
	}

	[Fact]
	public void FieldsAreSetReadAndReachTheServer()
	{
		Open("/login", "<html><body><form name='login' action='/signed' method='post'>"
			+ "<input type='text' name='user' value='old'><input type='password' name='pass'><input type='text' name='group'>"
			+ "<input type='checkbox' name='agree' value='yes'></form></body></html>");

		Assert.Equal("old", ie.EditboxGet("user"));
		ie.SetElement("user", "clerk");
		Assert.Equal("clerk", ie.EditboxGet("user"));
		ie.EditboxSet("pass", "s&cret");
		ie.EditboxClick("group");
		ie.EditboxClickAndSet("group", "north");
		ie.CheckToClickCheckbox("agree", false);

		Assert.True(ie.SubmitFormByName("login", false));
		// Fields arrive in document order and are form-encoded: "s&cret" becomes s%26cret. The
		// checkbox that was set sends its value "yes".
		Assert.Equal("POST /signed user=clerk&pass=s%26cret&group=north&agree=yes", Assert.Single(site.Requests("POST /signed")));
	}

	[Fact]
	public void ButtonsAndElementsAreClicked()
	{
		string page = "<html><body><form action='/posted' method='post'><input type='text' name='q' value='x'><input type='submit' name='go' value='Go'></form>"
			+ "<form action='/sent'><button name='send'>Send</button></form><a id='next' href='/next'>Next</a></body></html>";
		Open("/buttons", page);
		Assert.True(ie.ClickButton("go", false));
		// StartsWith, because the submit button's own value follows "go=".
		Assert.StartsWith("POST /posted q=x&go=", Assert.Single(site.Requests("POST /posted")));

		Open("/buttons", page);
		Assert.True(ie.ClickButtonWithValue("BUTTON", "Send", false));
		// The button form has no method, so it submits by GET with the button's name in the query.
		Assert.Single(site.Requests("GET /sent?send="));

		Open("/buttons", page);
		Assert.True(ie.ClickButtonWithValue("INPUT", "Go", false));
		// A second POST, made by finding the submit input through its displayed value "Go".
		Assert.Equal(2, site.Requests("POST /posted").Count);

		Open("/buttons", page);
		Assert.Equal("A", ie.GetElementById("next").tagName);
		ie.ClickElementById("next");
		Assert.Equal(site.Url + "next", ie.GetLocationUrl());

		Open("/buttons", page);
		ie.ClickElementByValue("A", "Next");
		// Clicking by text reaches /next a second time; ClickElementById made the first request.
		Assert.Equal(2, site.Requests("GET /next").Count);
	}

	[Fact]
	public void LinkIsClickedAndAMissingOneIsFalse()
	{
		Open("/links", "<html><body><a href='/remit'>Remittance</a> <a href='/claims'>Claims</a></body></html>");
		Assert.False(ie.ClickLink("Eligibility", false));
		// The lower-case name still finds "Claims", and the missing "Eligibility" returns false
		// without navigating.
		Assert.True(ie.ClickLink("claims", false));
		Assert.Equal(site.Url + "claims", ie.GetLocationUrl());
	}

	[Fact]
	public void LinkFiltersPickTheMatchingLink()
	{
		string page = "<html><body><a href='/f/icon-first'><img src='icon.gif'></a><a href='/f/835-new'>835 new</a> <a href='/f/835-old'>835 old</a>"
			+ " <a href='/f/999-old'>999 old</a><a href='/f/999-icon'><img src='icon.gif'></a></body></html>";
		Open("/files", page);
		// No link holds both "835" and "none"; both 835 links hold either "new" or "old"; and no
		// link text equals just "835". All three therefore return false.
		Assert.False(ie.ClickLinkWithFilter("835", "none", false));
		Assert.False(ie.ClickLinkWithoutFilters("835", "new", "old", false));
		Assert.False(ie.ClickExactLink("835", false));
		Assert.True(ie.ClickLinkWithFilter("835", "old", false));
		Assert.Equal(site.Url + "f/835-old", ie.GetLocationUrl());

		Open("/files", page);
		Assert.True(ie.ClickLinkWithoutFilter("835", "new", false));
		Assert.Equal(site.Url + "f/835-old", ie.GetLocationUrl());

		Open("/files", page);
		// Either filter may match: "835 new" holds "new", and it comes before "835 old".
		Assert.True(ie.ClickLinkWithFilters("835", "new", "none", false));
		Assert.Equal(site.Url + "f/835-new", ie.GetLocationUrl());

		// the name must be there whichever filter matches
		Open("/files", "<html><body><a href='/f/help-997'>About 997</a> <a href='/f/dl-997'>Download 997</a></body></html>");
		// "About 997" matches a filter but lacks "Download", so only the second link qualifies.
		Assert.True(ie.ClickLinkWithFilters("Download", "999", "997", false));
		Assert.Equal(site.Url + "f/dl-997", ie.GetLocationUrl());

		Open("/files", page);
		// "old" is in "835 old" and "999 old"; the first is excluded by "835", leaving /f/999-old.
		Assert.True(ie.ClickLinkWithoutFilters("old", "835", "icon", false));
		Assert.Equal(site.Url + "f/999-old", ie.GetLocationUrl());

		Open("/files", page);
		Assert.True(ie.ClickExactLink("835 old", false));
		Assert.Equal(site.Url + "f/835-old", ie.GetLocationUrl());

		// the icon link that follows the target name, not the one before it
		Open("/files", page);
		// Two links show icon.gif. The one before "999 old" is /f/icon-first, and the expected
		// click is /f/999-icon after it.
		Assert.True(ie.ClickIconButtonLink("999 old", "icon.gif", false));
		Assert.Equal(site.Url + "f/999-icon", ie.GetLocationUrl());
	}

	const string DROP_BOXES = "<html><body><form name='pick' action='/picked'><select name='state'><option value='AL'>Alabama</option>"
		+ "<option value='TX' selected>Texas</option><option value='WA'>Washington</option></select><select name='plan'>"
		+ "<option value='1'>Gold 2024 East</option><option value='2'>Gold 2025 West</option></select></form></body></html>";

	[Fact]
	public void DropBoxEndsOnTheWantedOption()
	{
		Open("/pick", DROP_BOXES);
		Assert.True(ie.SetDropBoxSelectedValue("state", "Alabama", false));
		Assert.True(ie.SubmitFormByName("pick", false));
		// The trailing space is the empty request body that Site appends to every request line.
		// plan=1 is sent because the plan box has no selected option and keeps its first.
		Assert.Single(site.Requests("GET /picked?state=AL&plan=1 "));
	}

	[Fact]
	public void DropBoxWalkFindsOptionsAndEndsWhenOneIsMissing()
	{
		Open("/pick", DROP_BOXES);
		// "wash" finds "Washington" in part and regardless of case, and the method returns the
		// option's full text.
		Assert.Equal("Washington", ie.SetDropBoxReturnValue("state", "wash", false));
		Assert.Equal("Gold 2025 West", ie.SetDropBoxWithFilter("plan", "Gold", "West", false));
		Assert.True(ie.SubmitFormByName("pick", false));
		Assert.Single(site.Requests("GET /picked?state=WA&plan=2 "));

		Open("/pick", DROP_BOXES);
		Assert.Equal("Gold 2024 East", ie.SetDropBoxWithFilters("plan", "Gold", "2024", "East", false));
		// Each call that looks for a missing option runs inside Within. These expect false or an
		// empty string.
		Assert.False(Within(() => ie.SetDropBoxSelectedValue("state", "Ohio", false)));
		Open("/pick", DROP_BOXES);
		Assert.Equal("", Within(() => ie.SetDropBoxReturnValue("state", "Ohio", false)));
		Assert.Equal("", Within(() => ie.SetDropBoxWithFilter("plan", "Gold", "North", false)));
		Open("/pick", DROP_BOXES);
		Assert.Equal("", Within(() => ie.SetDropBoxWithFilters("plan", "Gold", "2025", "East", false)));

		// an option without text ends the walk as well
		string blank = "<html><body><form><select name='plan'><option>Gold 2024 East</option><option></option><option>Gold 2025 West</option></select></form></body></html>";
		// The blank option sits between the match that lacks the filter and the one after it.
		Open("/blank", blank);
		Assert.Equal("", Within(() => ie.SetDropBoxWithFilter("plan", "Gold", "North", false)));
		Open("/blank", blank);
		Assert.Equal("", Within(() => ie.SetDropBoxWithFilters("plan", "Gold", "2025", "North", false)));
	}

	// a drop-box walk that does not end fails instead of hanging the run
	static T Within<T>(Func<T> walk)
	{
		Task<T> task = Task.Run(walk);
		Assert.True(task.Wait(30000), "the drop-box walk did not end");
		return task.Result;
	}

	[Fact]
	public void FormsSendTheirFieldsByPostAndGet()
	{
		Open("/forms", "<html><body><form name='claims' action='/upload' method='post'><input type='hidden' name='batch' value='7'>"
			+ "<input type='checkbox' name='urgent' checked><input type='checkbox' name='test' value='1'><input name='off' value='x' disabled>"
			+ "<select name='kind'><option value='837'>Claims</option><option value='270' selected>Eligibility</option></select>"
			+ "<textarea name='note'>a b</textarea></form></body></html>");
		Assert.True(ie.SubmitFormByName("claims", false));
		// Worked through the form: batch=7 (hidden); urgent=on (checked, with no value); test
		// omitted (unchecked); off omitted (disabled); kind=270 (selected option); note=a%20b
		// (textarea, space encoded as %20).
		Assert.Equal("POST /upload batch=7&urgent=on&kind=270&note=a%20b", Assert.Single(site.Requests("POST /upload")));

		Open("/legend", "<html><body><form action='/other'><input name='a' value='1'></form><form action='/status' method='post'>"
			+ "<fieldset><legend>Batch status</legend><input name='id' value='42'></fieldset></form></body></html>");
		Assert.False(ie.SubmitFormByLegend("Remittance", false));
		// The legend matches regardless of case. The first form, at /other, is passed over and
		// never posted.
		Assert.True(ie.SubmitFormByLegend("batch status", false));
		Assert.Equal("POST /status id=42", Assert.Single(site.Requests("POST /status")));

		Open("/search", "<html><body><form action='/find'><input name='member' value='A1'><input name='name' value='Lee'></form></body></html>");
		ie.SubmitFormThatEditBoxIsIn("name");
		// The form has no method, so its fields end up in the query of the URL the window reaches.
		Assert.Equal(site.Url + "find?member=A1&name=Lee", ie.GetLocationUrl());
	}

	[Fact]
	public void PageIsReadForErrorsMessagesAndText()
	{
		Open("/report", "<html><body><p>Status: <b>Accepted</b></p><p>Batch <b>42</b> done</p><div>Error: claim &amp; member unknown</div></body></html>");
		// The page holds "&amp;", and the check matches its decoded "&" regardless of case.
		Assert.True(ie.CheckPageForError("claim & member UNKNOWN"));
		Assert.False(ie.CheckPageForError("Rejected"));
		Assert.True(ie.CheckPageForMessage("batch"));
		Assert.False(ie.CheckPageForMessage("Rejected"));
		// The bold text of the first paragraph containing "Batch" is returned; with no such
		// paragraph the result is an empty string.
		Assert.Equal("42", ie.GetBoldTextContentsInParagraph("Batch"));
		Assert.Equal("", ie.GetBoldTextContentsInParagraph("Remittance"));

		ie.CreateTextFileFromDocument("report.txt");
		ie.CreateHtmlFileFromDocument("report.htm");
		// The text file holds the page without tags; the HTML file keeps the markup.
		Assert.Contains("Status: Accepted", workspace.Read("report.txt"));
		Assert.Contains("<p>Batch <b>42</b> done</p>", workspace.Read("report.htm"));
	}

	[Fact]
	public void FileListsAreReadFromLinksBoldTextAndTables()
	{
		Open("/list", "<html><body><a href='/files/a.835'>a.835</a><a href='/files/b.835'>b_old.835</a><a href='/files/c.txt'>c.txt</a>"
			+ "<b>x.835</b><b>y_old.835</b><table><tr><td><a href='/files/r1.835'>r1.835</a></td><td>01/02/2024</td></tr>"
			+ "<tr><td><a href='/files/r2.835'>r2.835</a></td><td>03/04/2024</td></tr></table></body></html>");
		// The results are listed from index 0, with null after the last name. The arrays are
		// recreated before each call, so earlier results do not linger.
		string[] types = { ".835", null };
		string[] names = new string[10];
		string[] links = new string[10];

		ie.GetFileNames(names, types);
		// This form returns each matching anchor's markup; the four anchors a, b_old, r1 and r2
		// leave names[4] null. The bold x.835 is not among them.
		Assert.Equal(new[] { "<a href='/files/a.835'>a.835</a>", "<a href='/files/b.835'>b_old.835</a>" }, names.Take(2));
		Assert.Null(names[4]);
		ie.GetExactFileNames(names = new string[10], types);
		Assert.Equal(new[] { "a.835", "b_old.835", "r1.835", "r2.835", null }, names.Take(5));
		ie.GetFileNamesAndLinks(names = new string[10], links, types);
		Assert.Equal(new[] { "r2.835", "<a href='/files/r2.835'>r2.835</a>" }, new[] { names[3], links[3] });
		ie.GetFileNamesAndLinksWithFilter(names = new string[10], links = new string[10], types, "old");
		Assert.Equal(new[] { "b_old.835", null }, names.Take(2));
		ie.GetFileNamesAndLinksWithoutFilter(names = new string[10], links = new string[10], types, "old");
		Assert.Equal(new[] { "a.835", "r1.835", "r2.835", null }, names.Take(4));
		Assert.Equal("<a href='/files/a.835'>a.835</a>", links[0]);
		ie.GetExclusiveFileNames(names = new string[10], types, "_old");
		// Anchor markup without "_old": a.835 first, then r1.835.
		Assert.Equal(new[] { "<a href='/files/a.835'>a.835</a>", "<a href='/files/r1.835'>r1.835</a>" }, names.Take(2));
		ie.GetExactExclusiveFileNames(names = new string[10], types, "_old");
		Assert.Equal(new[] { "a.835", "r1.835", "r2.835", null }, names.Take(4));
		ie.GetFilteredFileNamesByAnchor(names = new string[10], types, "r1");
		// Leaves out the anchor whose text holds "r1".
		Assert.Equal(new[] { "a.835", "b_old.835", "r2.835", null }, names.Take(4));
		ie.GetFilteredFileNamesByBoldText(names = new string[10], types, "_old");
		// Reads bold text rather than links: x.835 stays and y_old.835 is dropped.
		Assert.Equal(new[] { "x.835", null }, names.Take(2));
		ie.GetFileNamesByAnchorAndRange(names = new string[10], types, new[] { "r1", null });
		Assert.Equal(new[] { "r1.835", null }, names.Take(2));
		ie.GetFileNamesByTableAndRange(names = new string[10], types, new[] { "03/04", null });
		// Picks the table row whose cells hold "03/04" and returns that row's file link.
		Assert.Equal(new[] { "r2.835", null }, names.Take(2));
	}

	[Fact]
	public void FieldInANestedFrameIsSetAndItsFormSubmitted()
	{
		site.Page("/inner", "<html><frameset rows='20%,80%'><frame name='top' src='/banner'><frame name='main' src='/claim'></frameset></html>");
		site.Page("/banner", "<html><body>Claims</body></html>");
		site.Page("/claim", "<html><body><form name='claim' action='/framed' method='post'><input name='member' value=''></form></body></html>");
		Open("/frames", "<html><frameset cols='30%,70%'><frame name='menu' src='/banner'><frame name='body' src='/inner'></frameset></html>");

		// The frame path, from outer to inner: "body" loads /inner, whose "main" frame loads
		// /claim.
		ArrayList frames = new ArrayList { "body", "main" };
		ie.EditBoxInFrameSet(frames, "member", "M-123");
		ie.FormInFrameSubmit(frames, "claim");
		Assert.Equal("POST /framed member=M-123", Assert.Single(site.Requests("POST /framed")));
	}

	[Fact]
	public void FilesAreDownloadedAndUploaded()
	{
		site.Page("/upload", "<html><body>ok</body></html>");
		ie.DownloadFile(site.Url + "files/batch.835", "batch.835");
		// The site echoes the Authorization header, which is null here, so the content ends in a
		// space. The file is saved relative to the workspace folder.
		Assert.Equal("contents of /files/batch.835 ", workspace.Read("batch.835"));

		ie.UploadFile(site.Url + "upload", Path.Combine(workspace.Folder, "batch.835"));
		Assert.Contains("contents of /files/batch.835", Assert.Single(site.Requests("POST /upload")));
	}

	[Fact]
	public void DocumentCommandsRefreshAndOpenAWindow()
	{
		site.Page("/popup", "<html><head><title>Popup</title></head><body>new</body></html>");
		Open("/home", "<html><body>home</body></html>");
		ie.ExecuteCommand("Refresh", true);
		Assert.Equal(2, site.Requests("GET /home").Count);

		ie.OpenUrl(site.Url + "popup", true);
		// OpenUrl leaves the driver's own window on /home and opens a second window, found here by
		// its URL and closed.
		InternetExplorer popup = Assert.Single(Windows(), w => w.LocationURL == site.Url + "popup");
		popup.Quit();
		Assert.Equal(site.Url + "home", ie.GetLocationUrl());
	}
}
