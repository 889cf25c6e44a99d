using System;
using System.IO;
using System.Xml;
using System.Net;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;
using System.Collections;
using mshtml;
using SHDocVw;

namespace WebEcs
{
	public partial class IeDriver
	{
		//
		// Class Variables
		//
		InternetExplorer ieMain;
		
		/// <summary>
		/// Each member is a single bit, so values can be combined with | and passed as the
		/// Navigate2 flags.
		/// </summary>
		public enum BrowserNavConstants 
		{
			navOpenInNewWindow = 0x1,
			navNoHistory = 0x2,
			navNoReadFromCache = 0x4,
			navNoWriteToCache = 0x8,
			navAllowAutosearch = 0x10,
			navBrowserBar = 0x20,
			navHyperlink = 0x40,
			navEnforceRestricted = 0x80,
			navNewWindowsManaged = 0x100,
			navUntrustedForDownload = 0x200,
			navTrustedForActiveX = 0x400,
			navOpenInNewTab = 0x800,
			navOpenBackgroundTab = 0x1000,
			navKeepWordWheelText = 0x2000
		}

		const string IED_LOG_MESSAGE = "IedMessage";
        const string IED_ACTIVITY_FILE = "c:\\norrimex\\ecs\\WebEcsActivity.ccs";
		const string IED_ACTIVITY_MESSAGE = "ActMessage";
		public XmlTextWriter IedXmlCaptureWriter;

		/// <summary>
		/// This is written by the cancel timer on a thread-pool thread and read by WaitForPage on
		/// the calling thread.
		/// </summary>
		bool bWaitTimerCanceled = false;

		/// <summary>
		/// Every IeDriver starts and owns its own InternetExplorer instance.
		/// </summary>
		public IeDriver()
		{
			ieMain = new InternetExplorer();
		}

		/// <summary>
		/// The finalizer quits the browser for callers that never call Quit. Quit suppresses
		/// finalization, so the browser is not told to quit twice.
		/// </summary>
		~IeDriver()
		{
			ieMain.Quit();
		}

		public void InitializeCaptureLog(XmlTextWriter XmlCaptureWriter)
		{
			IedXmlCaptureWriter = XmlCaptureWriter;
		}

		/// <summary>
		/// InitializeCaptureLog must run first, because lock on a null reference throws. The lock
		/// serializes writes from the caller's thread and the timer threads in WaitForPage.
		/// </summary>
		public void WriteCaptureLogMessage(string szLogMessage, int iMode)
		{
			// Add time to the log message
			string szTimeString = "[" + DateTime.Now.ToLongTimeString() + "] ";
			lock (IedXmlCaptureWriter)
			{
				IedXmlCaptureWriter.WriteElementString(IED_LOG_MESSAGE, szTimeString + szLogMessage);
				// The writer is flushed after every element, so the log on disk keeps up with the
				// run.
				IedXmlCaptureWriter.Flush();
			}
		}

		public void WriteActivityFile(string szMessage)
		{
			XmlTextWriter ActXmlWriter;
			// The file is written only when it does not exist yet. An existing activity file is
			// left unchanged, so later messages are dropped until it is removed.
			if (File.Exists(IED_ACTIVITY_FILE) == false)
			{
				// A null encoding makes XmlTextWriter write UTF-8.
				ActXmlWriter = new XmlTextWriter(IED_ACTIVITY_FILE, null);
				ActXmlWriter.Formatting = Formatting.Indented;
				ActXmlWriter.WriteElementString(IED_ACTIVITY_MESSAGE, szMessage);
				ActXmlWriter.Close();
			}
		}

		public int GetIeHandle()
		{
			// This is the handle of the browser's top-level window.
			return ieMain.HWND;
		}

		public void Quit()
		{
			ieMain.Quit();
			// The browser is already closed, so the finalizer has nothing left to do.
			GC.SuppressFinalize(this);
		}

		public void Stop()
		{
			ieMain.Stop();
		}

		/// <summary>
		/// This returns true unless a wait was requested and WaitForPage gave up.
		/// </summary>
		public bool Refresh(bool bWait)
		{
			bool bResult = true;
			ieMain.Refresh();
			if(bWait)
			{
				// Check if the current screen is a new one
				//
				bResult = WaitForPage();
			}
			return bResult;
		}

		public bool GoBack(bool bWait)
		{
			bool bResult = true;
			ieMain.GoBack();
			if(bWait)
			{
				// Check if the current screen is a new one
				//
				bResult = WaitForPage();
			}
			return bResult;
		}

		public bool GoForward(bool bWait)
		{
			bool bResult = true;
			ieMain.GoForward();
			if(bWait)
			{
				// Check if the current screen is a new one
				//
				bResult = WaitForPage();
			}
			return bResult;
		}

		public string GetLocationUrl()
		{
			return ieMain.LocationURL;
		}

		public string GetLocationName()
		{
			return ieMain.LocationName;
		}

		/// <summary>
		/// A newly created InternetExplorer object stays hidden until Visible is set.
		/// </summary>
		public void MakeVisible(bool Visible)
		{
			ieMain.Visible = Visible;
		}

		public bool NavigateToUrl(string sUrl, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method NavigateToUrl() accessed", 0);
			bool bResult = true;
			string szLocationUrl = "";
			string szLocationName = "";
			// Missing.Value marks an optional COM argument as not supplied. The same object fills
			// the target frame, post data and headers slots.
			object targetFrame = Missing.Value;
			object szUrl = sUrl;
			// default(BrowserNavConstants) is 0, no flag set, so Navigate2 runs with none of the
			// options above. It is boxed because Navigate2 takes ref object.
			object Flags = default(BrowserNavConstants);

			// Set up the IE driver to navigate
			//
			WriteCaptureLogMessage("Attempting to access URL '" + sUrl + "'", 0);
			ieMain.Navigate2(ref szUrl, ref Flags, ref targetFrame, ref targetFrame, ref targetFrame); 
           
			// Check if the current screen is a new one
			//
			if (bWait == true)
			{
				bResult = WaitForPage();
			}

			// Make sure we have the right URL
			//
			szLocationUrl = GetLocationUrl();
			szLocationName = GetLocationName();
			WriteCaptureLogMessage("Current location URL is '" + szLocationUrl + "'", 0);
			WriteCaptureLogMessage("Current location name is '" + szLocationName + "'", 0);
			if (bResult == true)
			{
				if (szLocationUrl.IndexOf(sUrl) >= 0)
				{
					WriteCaptureLogMessage("URL Match", 0);
				}
				else
				{
					WriteCaptureLogMessage("Could not retrieve proper URL", 0);
					bResult = false;
				}
			}
			else
			{
				WriteCaptureLogMessage("WaitForPage() timed out for NavigateToUrl()", 0);
			}
			WriteCaptureLogMessage("IE Driver method NavigateToUrl() complete", 0);

			return bResult;
		}

		/// <summary>
		/// This overload returns right after Navigate2, without waiting or checking where the
		/// browser ended up.
		/// </summary>
		public void NavigateToUrl(string sUrl)
		{
			WriteCaptureLogMessage("IE Driver method simple NavigateToUrl() accessed", 0);
			object targetFrame = Missing.Value;
			object szUrl = sUrl;
			object Flags = default(BrowserNavConstants);

			// Set up the IE driver to navigate
			//
			WriteCaptureLogMessage("Attempting to access URL '" + sUrl + "'", 0);
			ieMain.Navigate2(ref szUrl, ref Flags, ref targetFrame, ref targetFrame, ref targetFrame); 
			WriteCaptureLogMessage("IE Driver method simple NavigateToUrl() complete", 0);
		}

		public void WaitForPageLoad()
		{
			// Check if the current screen is a new one
			//
			WriteCaptureLogMessage("IE Driver method WaitForPageLoad() accessed", 0);
			WaitForPage();
			WriteCaptureLogMessage("IE Driver method WaitForPageLoad() complete", 0);
		}

		/// <summary>
		/// Javascript code is asynchronous, so we need to make sure the waiting for a load is longer than the javascript method.
		/// </summary>
		public bool WaitForPage()
		{
			WriteCaptureLogMessage("IE Driver method WaitForPage() accessed", 0);

			// Here is the timer that will notify the app that we have been waiting for awhile
			//
			System.Timers.Timer tmWaitTimer = new System.Timers.Timer();
            tmWaitTimer.Elapsed += new ElapsedEventHandler(OnWaitTimer);
            // AutoReset stays at its default of true, so this fires every 5 s until stopped. A
            // page that takes 17 s logs the waiting message three times, at 5, 10 and 15 s.
            tmWaitTimer.Interval = 5000;
            tmWaitTimer.Start();

            // Here is the timer that will cancel the waitfor timer
			//
			System.Timers.Timer tmCancelTimer = new System.Timers.Timer();
			tmCancelTimer.Elapsed += new ElapsedEventHandler(OnCancelTimer);
			// This fires once, 60 s after the wait began, and is the only way the loop below can
			// give up. Every caller that passes a wait flag can therefore block for up to a minute
			// per WaitForPage call.
			tmCancelTimer.Interval = 60000;
			tmCancelTimer.AutoReset = false;
			tmCancelTimer.Start();

			// Here's the actual wait
			//
			while (tagREADYSTATE.READYSTATE_COMPLETE != (tagREADYSTATE)ieMain.ReadyState || ieMain.Busy){
				if(bWaitTimerCanceled){
					// Break out, return false, and stop all timers
					tmWaitTimer.Stop();
					tmCancelTimer.Stop();
					// The flag is cleared before returning so the next WaitForPage does not stop
					// on its first pass. The normal exit below leaves the flag untouched, because
					// the cancel timer has not fired by then.
					bWaitTimerCanceled = false;
					WriteCaptureLogMessage("IE Driver method WaitForPage() canceled", 0);

					// Method returns a bool that should be false
					//
					return false;
				}
			}

			// Stop the wait timers
			//
			tmWaitTimer.Stop();
			tmCancelTimer.Stop();
			WriteCaptureLogMessage("IE Driver method WaitForPage() complete", 0);

			// Method returns a bool that should be true
			//
			return true;
		}

		/// <summary>
		/// This runs every 5 s while a WaitForPage is spinning. The activity file is written only
		/// by the first call that finds it absent.
		/// </summary>
		private void OnWaitTimer(object sender, ElapsedEventArgs e)
		{
			WriteCaptureLogMessage("Waiting for page to load/refresh ...", 0);
			WriteActivityFile("Web page loading");
		}

		/// <summary>
		/// This runs at most once per WaitForPage, 60 s after the wait began, and makes the wait
		/// return false.
		/// </summary>
		private void OnCancelTimer(object sender, ElapsedEventArgs e)
		{
			WriteCaptureLogMessage("Could not load the web page", 0);
			WriteActivityFile("Web page not loading, aborting wait operation");
			bWaitTimerCanceled = true;
		}

		/// <summary>
		/// The browser is checked up to iWaitTimeInSeconds times, 1 s apart, then once more after
		/// the last sleep. 5 gives six checks over about 5 s. Zero or a negative value skips the
		/// loop and leaves only the final check.
		/// </summary>
		public bool CheckAndWaitForPageRefresh(int iWaitTimeInSeconds)
		{
			// Wait for the specified amount of time for the pages state to go into complete.
			// For this method only, check state after sleep.
			//
			WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() accessed", 0);
			for(int i=0;i<iWaitTimeInSeconds;i++)
			{
				// First check if the browser is finished with the refresh
				//
				if(tagREADYSTATE.READYSTATE_COMPLETE == (tagREADYSTATE)ieMain.ReadyState && ieMain.Busy == false)
				{
					WriteCaptureLogMessage("Refreshed, IE is ready", 0);
					WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
					return true;
				}
				
				// Sleep it if its not finished
				//
				System.Threading.Thread.Sleep(1000);
			}

			// Here is the last check
			//
			if (tagREADYSTATE.READYSTATE_COMPLETE != (tagREADYSTATE)ieMain.ReadyState || ieMain.Busy)
			{
				// Browser is still not refreshed and not ready, return not ready!
				//
				WriteCaptureLogMessage("Time out waiting for refresh (wait time: " + iWaitTimeInSeconds + " seconds)", 0);
				WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
				return false;
			}

			// The browser is ready and has refreshed
			//
			WriteCaptureLogMessage("Stationary, IE is ready" , 0);
			WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
			return true;
		}

		private HTMLInputElement GetElement(string ElementName)
		{
			WriteCaptureLogMessage("IE Driver method GetElement() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			WriteCaptureLogMessage("IE Driver method GetElement() complete", 0);
			// document.all.item(name, 0) returns the first element whose name or id matches. The
			// cast requires that element to be an input element.
			return (HTMLInputElement)(htmldoc.all.item(ElementName, 0));
		}

		public void SetElement(string ElementName, string Value)
		{
			WriteCaptureLogMessage("IE Driver method SetElement() accessed", 0);
			HTMLInputElement editbox = (HTMLInputElement)(((HTMLDocument)this.ieMain.Document).all.item(ElementName, 0));
			editbox.value = Value;
			WriteCaptureLogMessage("IE Driver method SetElement() complete", 0);
		}

		public IHTMLElement GetElementById(string ElementId)
		{
			WriteCaptureLogMessage("IE Driver method GetElementById() accessed", 0);
			HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
			IHTMLElement Element = htmldoc.getElementById(ElementId);
			// htmldoc is read once, so every retry queries the same document object. The worst
			// case is 11 lookups over about 10 s, and the result is null if the element never
			// appears.
			for (int i=0; ((Element == null) && (i<10)); i++)
			{
				System.Threading.Thread.Sleep(1000);
				Element = htmldoc.getElementById(ElementId);
			}
			WriteCaptureLogMessage("IE Driver method GetElementById() complete", 0);
			return Element;
		}

		public void ClickElementById(string ElementId) 
		{
			WriteCaptureLogMessage("IE Driver method ClickElementById() accessed", 0);
			IHTMLElement Element = GetElementById(ElementId);
			Element.click();
			WriteCaptureLogMessage("IE Driver method ClickElementById() complete", 0);
		}

		private IHTMLElement GetElementByValueOnce(string TagName, string ElementValue)
		{
			WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() accessed", 0);
			HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.getElementsByTagName(TagName);
			IEnumerator enumer = elements.GetEnumerator();
			while(enumer.MoveNext()) {
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				// This is an exact, case-sensitive compare against outerText. The first element of
				// that tag that matches wins.
				if (HtmlElement.outerText == ElementValue)
				{
					WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);
					return HtmlElement;
				}
			}
			
			WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);
			return null;
		}

		protected IHTMLElement GetElementByValue(string TagName, string ElementValue)
		{
			WriteCaptureLogMessage("IE Driver method GetElementByValue() accessed", 0);
			int timer = 0;
			IHTMLElement Element = GetElementByValueOnce(TagName, ElementValue);
			// Unlike GetElementById, each retry re-reads the Document, so a page that replaced its
			// document is searched too. That gives 11 attempts over about 10 s, with null at the
			// end.
			while ((Element == null) && (timer <10))
			{
				System.Threading.Thread.Sleep(1000);
				Element = GetElementByValueOnce(TagName, ElementValue);
				timer++;
			}
			WriteCaptureLogMessage("IE Driver method GetElementByValue() complete", 0);
			return Element;
		}

		private HTMLInputElement GetInputElementByValueOnce(string TagName, string ElementValue)
		{
			WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() accessed", 0);
			HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.getElementsByTagName(TagName);
			IEnumerator enumer = elements.GetEnumerator();
			while(enumer.MoveNext()) {
				// Every element of the tag must cast to HTMLInputElement, so TagName has to name
				// input elements.
				HTMLInputElement HtmlElement = (HTMLInputElement)enumer.Current;
				if (HtmlElement.value == ElementValue || HtmlElement.outerText == ElementValue)
				{
					WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);
					return HtmlElement;
				}
			}
			
			WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);
			return null;
		}

		protected HTMLInputElement GetInputElementByValue(string TagName, string ElementValue)
		{
			// This is the same as the previous method except it only returns HTMLInputElements, not all IHTMLElements
			//
			WriteCaptureLogMessage("IE Driver method GetElementByValue() accessed", 0);
			int timer = 0;
			HTMLInputElement Element = GetInputElementByValueOnce(TagName, ElementValue);
			while ((Element == null) && (timer <10))
			{
				System.Threading.Thread.Sleep(1000);
				Element = GetInputElementByValueOnce(TagName, ElementValue);
				timer++;
			}
			WriteCaptureLogMessage("IE Driver method GetElementByValue() complete", 0);
			return Element;
		}

		public void ClickElementByValue(string TagName, string ElementValue)
		{
			WriteCaptureLogMessage("IE Driver method ClickElementByValue() accessed", 0);
			IHTMLElement Element = GetElementByValue(TagName, ElementValue);
			Element.click();
			WriteCaptureLogMessage("IE Driver method ClickElementByValue() complete", 0);
		}

		public string EditboxGet(string EditboxName)
		{
			WriteCaptureLogMessage("IE Driver method EditboxGet() accessed", 0);
			HTMLInputElement Editbox = this.GetElement(EditboxName);
			WriteCaptureLogMessage("Retrieved value '" + Editbox.value + "' from edit box '" + EditboxName + "'", 0);
			WriteCaptureLogMessage("IE Driver method EditboxGet() complete", 0);
			return Editbox.value;
		}

		public void EditboxSet(string EditboxName, string Value)
		{
			WriteCaptureLogMessage("IE Driver method EditboxSet() accessed", 0);
			HTMLInputElement Editbox = this.GetElement(EditboxName);
			// Setting focus and value
			//
			WriteCaptureLogMessage("Setting focus on edit box '" + EditboxName + "'", 0);
			// Assigning value does not raise keyboard events in the page. Here the box only gets
			// focus first.
			Editbox.focus();
			WriteCaptureLogMessage("Setting value '" + Value + "' on edit box '" + EditboxName + "'", 0);
			Editbox.value = Value;
			WriteCaptureLogMessage("IE Driver method EditboxSet() complete", 0);
		}

		public void EditboxClick(string EditboxName)
		{
			WriteCaptureLogMessage("IE Driver method EditboxClick() accessed", 0);
			HTMLInputElement Editbox = this.GetElement(EditboxName);
			WriteCaptureLogMessage("Clicking edit box '" + EditboxName + "'", 0);
			Editbox.click();
			WriteCaptureLogMessage("IE Driver method EditboxClick() complete", 0);
		}

		public void EditboxClickAndSet(string EditboxName, string Value)
		{
			WriteCaptureLogMessage("IE Driver method EditboxClickAndSet() accessed", 0);
			HTMLInputElement Editbox = this.GetElement(EditboxName);
			// Give it focus by clicking on the edit box
			//
			WriteCaptureLogMessage("Clicking edit box '" + EditboxName + "'", 0);
			// Here a click, not focus, precedes the value assignment.
			Editbox.click();
			WriteCaptureLogMessage("Setting value '" + Value + "' on edit box '" + EditboxName + "'", 0);
			Editbox.value = Value;
			WriteCaptureLogMessage("IE Driver method EditboxClickAndSet() complete", 0);
		}

		public bool ClickButton(string sButtonName, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method ButtonClick() accessed", 0);
			string szOrigURL;
			string szNewURL;

			// Grab the button and its original url
			//
			HTMLInputElement Button = this.GetElement(sButtonName);
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			// Click the button
			//
			WriteCaptureLogMessage("Clicking setting active button '" + sButtonName + "'", 0);
			// The order is setActive, then clearAttributes, then click, so the click happens after
			// the attributes have been cleared.
			Button.setActive();
			WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
			Button.clearAttributes();
			WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
			Button.click();

			// Check if the current screen is a new one
			//
			if (bWait == true)
			{
				// Wait for the page to Load
				//
				if (!WaitForPage())
				{
					// Check if the button click succeeded, then timed out
					//
					WriteCaptureLogMessage("WaitForPage() timed out for ClickButton()", 0);
					// The recovery choice rests on an exact, case-sensitive string compare. A
					// changed query string or a trailing slash counts as a new URL and takes the
					// refresh branch.
					szNewURL = GetLocationUrl();
					WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

					// An unexpected timeout occurred, currently stuck in 
					// new URL, so refresh to original URL to avoid 
					// an unstable state and break out of the loop
					//
					if (szNewURL.Equals(szOrigURL) == false)
					{
						WriteCaptureLogMessage("Attempting to refresh page", 0);
						// Refresh reloads whatever page is current, which here is the new URL.
						// Refresh(true) waits again, so the worst case is about 60 s plus 60 s
						// plus the 2 s sleep below, roughly 122 s.
						Stop();
						if (Refresh(true))
						{
							WriteCaptureLogMessage("Refresh successful", 0);	
						}
						else
						{
							WriteCaptureLogMessage("Page cannot currently load", 0);
							return false;
						}
					}
					else
					{
						// Else we are in a click error
						// Try to re-click once and if it fails
						// break the cycle.
						//
						WriteCaptureLogMessage("Attempting to re-click button", 0);
						// This is the same element object fetched before the first click. The
						// second click gets one more WaitForPage of up to 60 s.
						Button.click();
						if (WaitForPage())
						{
							WriteCaptureLogMessage("Page loaded successfully", 0);	
						}
						else
						{
							WriteCaptureLogMessage("Page cannot currently load", 0);
							return false;
						}
					}
				}

				// Sleep a couple more seconds to see if the screen is finished loading
				//
				System.Threading.Thread.Sleep(2000);
			}

			WriteCaptureLogMessage("IE Driver method ClickButton() complete", 0);
			return true;
		}

		public bool ClickButtonWithValue(string ButtonName, string ButtonValue, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method ButtonClick() accessed", 0);
			string szOrigURL;
			string szNewURL;

			// Grab the button and its original url
			//
			HTMLInputElement Button = this.GetInputElementByValue(ButtonName, ButtonValue);
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			// Click the button
			//
			WriteCaptureLogMessage("Clicking setting active button '" + ButtonName + "'", 0);
			Button.setActive();
			WriteCaptureLogMessage("Clearing attributes for button '" + ButtonName + "'", 0);
			Button.clearAttributes();
			WriteCaptureLogMessage("Clicking on button '" + ButtonName + "'", 0);
			Button.click();

			// Check if the current screen is a new one
			//
			if (bWait == true)
			{
				// Wait for the page to Load
				//
				if (!WaitForPage())
				{
					// Check if the button click succeeded, then timed out
					//
					WriteCaptureLogMessage("WaitForPage() timed out for ClickButtonWithValue()", 0);
					szNewURL = GetLocationUrl();
					WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

					// An unexpected timeout occurred, currently stuck in 
					// new URL, so refresh to original URL to avoid 
					// an unstable state and break out of the loop
					//
					if (szNewURL.Equals(szOrigURL) == false)
					{
						WriteCaptureLogMessage("Attempting to refresh page", 0);
						Stop();
						if (Refresh(true))
						{
							WriteCaptureLogMessage("Refresh successful", 0);	
						}
						else
						{
							WriteCaptureLogMessage("Page cannot currently load", 0);
							return false;
						}
					}
					else
					{
						// Else we are in a click error
						// Try to re-click once and if it fails
						// break the cycle.
						//
						WriteCaptureLogMessage("Attempting to re-click button", 0);
						Button.click();
						if (WaitForPage())
						{
							WriteCaptureLogMessage("Page loaded successfully", 0);	
						}
						else
						{
							WriteCaptureLogMessage("Page cannot currently load", 0);
							return false;
						}
					}
				}

				// Sleep a couple more seconds to see if the screen is finished loading
				//
				System.Threading.Thread.Sleep(2000);
			}

			WriteCaptureLogMessage("IE Driver method ClickButtonWithValue() complete", 0);
			return true;
		}

		public bool ClickLink(string sLinkName, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method ClickLink() accessed", 0);
			HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			string szOrigURL;
			string szNewURL;

			// Get the current URL
			//
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			IEnumerator enumer = elements.GetEnumerator();
			WriteCaptureLogMessage("Searching for link '" + sLinkName + "'", 0);
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				// This is a case-insensitive substring test on the whole outerHTML, so href and
				// other attributes count. "Home" also matches a link to "homepage.htm", and an
				// empty sLinkName matches every anchor.
				if (((HtmlElement.tagName.ToUpper()).Equals("A")) && ((HtmlElement.outerHTML.ToUpper()).IndexOf(sLinkName.ToUpper()) >= 0)){
					WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
					// Every matching link waits 3 s before the click, on top of any page wait.
					System.Threading.Thread.Sleep(3000);
					HtmlElement.click();

					// Check if the current screen is a new one
					//
					if (bWait == true)
					{
						// Wait for the page to Load
						//
						if (!WaitForPage())
						{
							// Check if the link click succeeded, then timed out
							//
							WriteCaptureLogMessage("WaitForPage() timed out for ClickLink()", 0);
							szNewURL = GetLocationUrl();
							WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

							// An unexpected timeout occurred, currently stuck in 
							// new URL, so refresh to original URL to avoid 
							// an unstable state and break out of the loop
							//
							if (szNewURL.Equals(szOrigURL) == false)
							{
								WriteCaptureLogMessage("Attempting to refresh page", 0);
								Stop();
								if (Refresh(true))
								{
									WriteCaptureLogMessage("Refresh successful", 0);	
								}
								else
								{
									WriteCaptureLogMessage("Page cannot currently load", 0);
									return false;
								}
							}
							else
							{
								// Else we are in a click error
								// Try to re-click once and if it fails
								// break the cycle.
								//
								WriteCaptureLogMessage("Attempting to re-click link", 0);
								HtmlElement.click();
								if (WaitForPage())
								{
									WriteCaptureLogMessage("Page loaded successfully", 0);	
								}
								else
								{
									WriteCaptureLogMessage("Page cannot currently load", 0);
									return false;
								}
							}
						}

						// Sleep a couple more seconds to see if the screen is finished loading
						//
						System.Threading.Thread.Sleep(2000);
					}
					WriteCaptureLogMessage("IE Driver method ClickLink() complete", 0);
					// The method returns straight after the first match, so the enumeration never
					// continues over a document the click may have replaced.
					return true;
				}
			}

			// Eventually we return false if no links found
			//
			WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);
			WriteCaptureLogMessage("IE Driver method ClickLink() complete", 0);
			return false;
		}

		public bool ClickExactLink(string LinkName, bool Wait)
		{
			WriteCaptureLogMessage("IE Driver method ClickExactLink() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (HtmlElement.tagName.ToUpper().Equals("A")){
					string szInnerHTML = HtmlElement.innerHTML;
					string szInnerText = HtmlElement.innerText;
					// If there is a leading or trailing space, I am not to worry, it's a unique sentence
					//
					if (szInnerText != null && (szInnerText.Equals(LinkName) || szInnerText.Equals(LinkName + " ") || szInnerHTML.Equals(LinkName) || szInnerHTML.Equals(LinkName + " ") || szInnerText.Equals(" " + LinkName + " ") || szInnerHTML.Equals(" " + LinkName + " ")))
					{
						System.Threading.Thread.Sleep(3000);
						HtmlElement.click();
						if (Wait)
						{
							// The result of WaitForPage is not checked here. The method returns
							// true once the link is clicked, whether or not the page loaded.
							WaitForPage();
							System.Threading.Thread.Sleep(2000);
						}
						WriteCaptureLogMessage("Exact link '" + LinkName + "' has been found and clicked", 0);
						WriteCaptureLogMessage("IE Driver method ClickExactLink() complete", 0);
						return true;
					}
				}
			}
			WriteCaptureLogMessage("Exact link '" + LinkName + "' could not be found", 0);
			WriteCaptureLogMessage("IE Driver method ClickExactLink() complete", 0);
			return false;
		}
			
		public bool ClickIconButtonLink(string TargetName, string ButtonName, bool Wait)
		{
			WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			// Within out method, we're only looking for a name of a link within the link.  This link contains the target name of the file, and we need to search its inner html
			// to find only those icon buttons below the name of that file
			//
			bool FoundTargetName = false;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (HtmlElement.tagName.ToUpper().Equals("A"))
				{
					// Check if we are at our name yet.  If so, set a flag to search for icons (which come later in the inner html).
					if (HtmlElement.innerHTML.Equals(TargetName))
					{
						WriteCaptureLogMessage("Target file name found '" + TargetName + "'", 0);
						FoundTargetName = true;
					}
					string szOuterHTML = HtmlElement.outerHTML;
					// FoundTargetName stays true for the rest of the document once the target
					// anchor is seen. The first later anchor containing ButtonName is clicked, and
					// that can be the target anchor itself.
					if (FoundTargetName && szOuterHTML.ToUpper().IndexOf(ButtonName.ToUpper()) > 0 )   // > 0 since there is at least one character before the item we intend to return.  
					{
						WriteCaptureLogMessage("Clicking button icon link name '" + HtmlElement.outerHTML + "'", 0);
						HtmlElement.click();
						if (Wait)
						{
							WaitForPage();
							System.Threading.Thread.Sleep(2000);
						}
						WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() complete", 0);
						return true;
					}
				}
			}

			WriteCaptureLogMessage("Icon Button Link not found", 0);
			WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() complete", 0);
			return false;
		}

		public bool ClickLinkWithFilter(string sLinkName, string sFilter, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			string szOrigURL;
			string szNewURL;

			// Get the current URL
			//
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			IEnumerator enumer = elements.GetEnumerator();
			WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filter '" + sFilter + "'", 0);
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (HtmlElement.tagName.ToUpper().Equals("A")){
					string szOuterHTML = HtmlElement.outerHTML;
					// IndexOf("") returns 0, so an empty sFilter lets every link that matches the
					// name through.
					if ((szOuterHTML.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0) && (szOuterHTML.ToUpper().IndexOf(sFilter.ToUpper()) >= 0)){
						WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
						System.Threading.Thread.Sleep(3000);
						HtmlElement.click();

						// Check if the current screen is a new one
						//
						if (bWait == true)
						{
							// Wait for the page to Load
							//
							if (!WaitForPage())
							{
								// Check if the link click succeeded, then timed out
								//
								WriteCaptureLogMessage("WaitForPage() timed out for ClickLinkWithFilter()", 0);
								szNewURL = GetLocationUrl();
								WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

								// An unexpected timeout occurred, currently stuck in 
								// new URL, so refresh to original URL to avoid 
								// an unstable state and break out of the loop
								//
								if (szNewURL.Equals(szOrigURL) == false)
								{
									WriteCaptureLogMessage("Attempting to refresh page", 0);
									Stop();
									if (Refresh(true))
									{
										WriteCaptureLogMessage("Refresh successful", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
								else
								{
									// Else we are in a click error
									// Try to re-click once and if it fails
									// break the cycle.
									//
									WriteCaptureLogMessage("Attempting to re-click link", 0);
									HtmlElement.click();
									if (WaitForPage())
									{
										WriteCaptureLogMessage("Page loaded successfully", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
							}

							// Sleep a couple more seconds to see if the screen is finished loading
							//
							System.Threading.Thread.Sleep(2000);
						}
						WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() complete", 0);
						return true;
					}
				}
			}

			// Eventually we return false if no links found
			//
			WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);
			WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() complete", 0);
			return false;
		}

		public bool ClickLinkWithoutFilter(string sLinkName, string sFilter, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			string szOrigURL;
			string szNewURL;

			// Get the current URL
			//
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			IEnumerator enumer = elements.GetEnumerator();
			WriteCaptureLogMessage("Searching for link '" + sLinkName + "' while ignoring links with filter '" + sFilter + "'", 0);
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (HtmlElement.tagName.ToUpper().Equals("A")){
					string szOuterHTML = HtmlElement.outerHTML;
					// An empty sFilter is found at index 0 in every link, so no link passes and
					// the method returns false.
					if ((szOuterHTML.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0) && (szOuterHTML.ToUpper().IndexOf(sFilter.ToUpper()) < 0)){
						WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
						System.Threading.Thread.Sleep(3000);
						HtmlElement.click();

						// Check if the current screen is a new one
						//
						if (bWait == true)
						{
							// Wait for the page to Load
							//
							if (!WaitForPage())
							{
								// Check if the link click succeeded, then timed out
								//
								WriteCaptureLogMessage("WaitForPage() timed out for ClickLinkWithoutFilter()", 0);
								szNewURL = GetLocationUrl();
								WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

								// An unexpected timeout occurred, currently stuck in 
								// new URL, so refresh to original URL to avoid 
								// an unstable state and break out of the loop
								//
								if (szNewURL.Equals(szOrigURL) == false)
								{
									WriteCaptureLogMessage("Attempting to refresh page", 0);
									Stop();
									if (Refresh(true))
									{
										WriteCaptureLogMessage("Refresh successful", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
								else
								{
									// Else we are in a click error
									// Try to re-click once and if it fails
									// break the cycle.
									//
									WriteCaptureLogMessage("Attempting to re-click link", 0);
									HtmlElement.click();
									if (WaitForPage())
									{
										WriteCaptureLogMessage("Page loaded successfully", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
							}

							// Sleep a couple more seconds to see if the screen is finished loading
							//
							System.Threading.Thread.Sleep(2000);
						}
						WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() complete", 0);
						return true;
					}
				}
			}

			// Eventually we return false if no links found
			//
			WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);
			WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() complete", 0);
			return false;
		}

		public bool ClickLinkWithFilters(string sLinkName, string sFilter1, string sFilter2, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method ClickLinkWithFilters() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			string szOrigURL;
			string szNewURL;

			// Get the current URL
			//
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			IEnumerator enumer = elements.GetEnumerator();
			WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filters '" + sFilter1 + "' or '" + sFilter2 + "'", 0);
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (HtmlElement.tagName.ToUpper().Equals("A")){
					string szOuterHTML = HtmlElement.outerHTML;
					// The name must match, plus at least one of the two filters.
					if ((szOuterHTML.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0) && ((szOuterHTML.ToUpper().IndexOf(sFilter1.ToUpper()) >= 0) || (szOuterHTML.ToUpper().IndexOf(sFilter2.ToUpper()) >= 0))){
						WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
						System.Threading.Thread.Sleep(3000);
						HtmlElement.click();

						// Check if the current screen is a new one
						//
						if (bWait == true)
						{
							// Wait for the page to Load
							//
							if (!WaitForPage())
							{
								// Check if the link click succeeded, then timed out
								//
								WriteCaptureLogMessage("WaitForPage() timed out for ClickLinkWithFilters()", 0);
								szNewURL = GetLocationUrl();
								WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

								// An unexpected timeout occurred, currently stuck in 
								// new URL, so refresh to original URL to avoid 
								// an unstable state and break out of the loop
								//
								if (szNewURL.Equals(szOrigURL) == false)
								{
									WriteCaptureLogMessage("Attempting to refresh page", 0);
									Stop();
									if (Refresh(true))
									{
										WriteCaptureLogMessage("Refresh successful", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
								else
								{
									// Else we are in a click error
									// Try to re-click once and if it fails
									// break the cycle.
									//
									WriteCaptureLogMessage("Attempting to re-click link", 0);
									HtmlElement.click();
									if (WaitForPage())
									{
										WriteCaptureLogMessage("Page loaded successfully", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
							}

							// Sleep a couple more seconds to see if the screen is finished loading
							//
							System.Threading.Thread.Sleep(2000);
						}
						WriteCaptureLogMessage("IE Driver method ClickLinkWithFilters() complete", 0);
						return true;
					}
				}
			}

			// Eventually we return false if no links found
			//
			WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);
			WriteCaptureLogMessage("IE Driver method ClickLinkWithFilters() complete", 0);
			return false;
		}

		public bool ClickLinkWithoutFilters(string sLinkName, string sFilter1, string sFilter2, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilters() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			string szOrigURL;
			string szNewURL;

			// Get the current URL
			//
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			IEnumerator enumer = elements.GetEnumerator();
			WriteCaptureLogMessage("Searching for link '" + sLinkName + "' while ignoring links with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (HtmlElement.tagName.ToUpper().Equals("A")){
					string szOuterHTML = HtmlElement.outerHTML;
					// The name must match, and neither filter may appear. An empty filter
					// therefore excludes every link.
					if ((szOuterHTML.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0) && (szOuterHTML.ToUpper().IndexOf(sFilter1.ToUpper()) < 0) && (szOuterHTML.ToUpper().IndexOf(sFilter2.ToUpper()) < 0)){
						WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);
						System.Threading.Thread.Sleep(3000);
						HtmlElement.click();

						// Check if the current screen is a new one
						//
						if (bWait == true)
						{
							// Wait for the page to Load
							//
							if (!WaitForPage())
							{
								// Check if the link click succeeded, then timed out
								//
								WriteCaptureLogMessage("WaitForPage() timed out for ClickLinkWithoutFilters()", 0);
								szNewURL = GetLocationUrl();
								WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

								// An unexpected timeout occurred, currently stuck in 
								// new URL, so refresh to original URL to avoid 
								// an unstable state and break out of the loop
								//
								if (szNewURL.Equals(szOrigURL) == false)
								{
									WriteCaptureLogMessage("Attempting to refresh page", 0);
									Stop();
									if (Refresh(true))
									{
										WriteCaptureLogMessage("Refresh successful", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
								else
								{
									// Else we are in a click error
									// Try to re-click once and if it fails
									// break the cycle.
									//
									WriteCaptureLogMessage("Attempting to re-click link", 0);
									HtmlElement.click();
									if (WaitForPage())
									{
										WriteCaptureLogMessage("Page loaded successfully", 0);	
									}
									else
									{
										WriteCaptureLogMessage("Page cannot currently load", 0);
										return false;
									}
								}
							}

							// Sleep a couple more seconds to see if the screen is finished loading
							//
							System.Threading.Thread.Sleep(2000);
						}
						WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilters() complete", 0);
						return true;
					}
				}
			}

			// Eventually we return false if no links found
			//
			WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);
			WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilters() complete", 0);
			return false;
		}

		public void CreateTextFileFromDocument(string FilePathName)
		{
			WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocument() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			// StreamWriter replaces an existing file and writes UTF-8.
			using (StreamWriter sw = new StreamWriter(FilePathName))
			{
				sw.Write(htmldoc.body.innerText);
			}
			WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocument() complete", 0);
		}

		public void CreateHtmlFileFromDocument(string FilePathName)
		{
			WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			using (StreamWriter sw = new StreamWriter(FilePathName))
			{
				sw.Write(htmldoc.body.innerHTML);
			}
			WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() complete", 0);
		}

		public bool SetDropBoxSelectedValue(string DropBoxName, string SelectedValue, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() accessed", 0);
			int flag = -1;
			bool DropBoxFound = false;
			// flag is never changed, so this loop ends only through one of the returns inside it.
			while(flag == -1){
				HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
				IHTMLElementCollection elements = htmldoc.all;
				DropBoxFound = false;
				IEnumerator enumer = elements.GetEnumerator();
				while(enumer.MoveNext()){
					IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
					// The option must carry " SELECTED" after position 0 of its outerHTML, and its
					// parent's outerHTML must contain the box name after position 0. The parent's
					// outerHTML includes its options, so the name can also match option text.
					// Nothing is selected here; the currently selected option is only tested.
					if ((HtmlElement.tagName.ToUpper().Equals("OPTION")) && (HtmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0) && (HtmlElement.parentElement.outerHTML.ToUpper().IndexOf(DropBoxName.ToUpper()) > 0)){
						DropBoxFound = true;
						// This is a trimmed, case-insensitive prefix test. " abc " matches an
						// option reading "ABC Corp". An empty SelectedValue matches the first
						// selected option found.
						if(HtmlElement.innerText.Trim().ToUpper().StartsWith(SelectedValue.Trim().ToUpper())){
							//found it, now just return
							WriteCaptureLogMessage("Found option '" + SelectedValue + "' for drop box '" + DropBoxName + "'", 0);
							WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() complete", 0);
							return true;
						}
						//if inner text ouble empty, then IE hasn't recognized all the changed attributes...need to run 
						//through loop again
						else if (HtmlElement.innerText.Trim().Length == 0){
							DropBoxFound = false;
							break;
						}
						//reset all attributes for next check to pick up
						else
							HtmlElement.outerText = "";
					}
				}
				if(!DropBoxFound){
					WriteCaptureLogMessage("Could not find option '" + SelectedValue + "' for drop box '" + DropBoxName + "'", 0);
					System.Console.WriteLine("Unable to set drop box value. Possible causes: Drop box " + DropBoxName + " not found or " + SelectedValue + " is an invalid selection in the drop box");
					WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() complete", 0);
					return false;	
				}
			}
			WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() complete", 0);
			return false;
		}

		public string SetDropBoxReturnValue(string DropBoxName, string SelectedValue, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() accessed", 0);
			int flag = -1;
			bool DropBoxFound = false;
			while(flag == -1){
				HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
				IHTMLElementCollection elements = htmldoc.all;
				DropBoxFound = false;
				IEnumerator enumer = elements.GetEnumerator();
				while(enumer.MoveNext()){
					IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
					if ((HtmlElement.tagName.ToUpper().Equals("OPTION")) && (HtmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0) && (HtmlElement.parentElement.outerHTML.ToUpper().IndexOf(DropBoxName.ToUpper()) > 0)){
						DropBoxFound = true;
						if(HtmlElement.innerText.Trim().ToUpper().StartsWith(SelectedValue.Trim().ToUpper())){
							//found it, now just return
							WriteCaptureLogMessage("Found option '" + SelectedValue + "' for drop box '" + DropBoxName + "'", 0);
							WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() complete", 0);
							// The value returned is the matching option's innerHTML. An empty
							// string means no match.
							return HtmlElement.innerHTML;
						}
						//if inner text ouble empty, then IE hasn't recognized all the changed attributes...need to run 
						//through loop again
						else if (HtmlElement.innerText.Trim().Length == 0){
							DropBoxFound = false;
							break;
						}
						//reset all attributes for next check to pick up
						else
							HtmlElement.outerText = "";
					}
				}
				if(!DropBoxFound){
					WriteCaptureLogMessage("Could not find option '" + SelectedValue + "' for drop box '" + DropBoxName + "'", 0);
					System.Console.WriteLine("Unable to set drop box value. Possible causes: Drop box " + DropBoxName + " not found or " + SelectedValue + " is an invalid selection in the drop box");
					WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() complete", 0);
					return "";
				}
			}
			WriteCaptureLogMessage("IE Driver method SetDropBoxSelectedValue() complete", 0);
			return "";
		}

		public string SetDropBoxWithFilter(string sDropBoxName, string sSelectedValue, string sFilter, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() accessed", 0);
			int flag = -1;
			bool DropBoxFound = false;
			while ( flag == -1 )
			{
				HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
				IHTMLElementCollection elements = htmldoc.all;
				DropBoxFound = false;
				IEnumerator enumer = elements.GetEnumerator();
				while(enumer.MoveNext()){
					IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
					if ((HtmlElement.tagName.ToUpper().Equals("OPTION")) && (HtmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0) && (HtmlElement.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0))
					{
						DropBoxFound = true;
						WriteCaptureLogMessage("Found drop box '" + sDropBoxName + "'", 0);
						// The filter must appear after position 0 of the trimmed option text, so
						// it cannot be the prefix itself. Value "abc" with filter "west" matches
						// "ABC - West", where the filter sits at index 6.
						if(HtmlElement.innerText.Trim().ToUpper().StartsWith(sSelectedValue.Trim().ToUpper()) && (HtmlElement.innerText.Trim().ToUpper().IndexOf(sFilter.Trim().ToUpper()) > 0))
						{
							WriteCaptureLogMessage("Found option '" + sSelectedValue + "' with filter '" + sFilter + "'", 0);
							WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() complete", 0);
							return HtmlElement.innerHTML;
						}
						else if (HtmlElement.innerText.Trim().Length == 0)
						{
							// An option without text ends the walk: looping again would find it again
							DropBoxFound = false;
							break;
						}
						else
							HtmlElement.outerText = "";
					}
				}
				// When the box was found but nothing matched, the loop runs another pass. When the
				// box was not found, the loop stops.
				if(DropBoxFound)
				{
					// This means inner text not empty but filter and selection has not been found
					//
					WriteCaptureLogMessage("Could not find options '" + sSelectedValue + "', '" + sFilter + "'", 0);
				}
				else
				{
					WriteCaptureLogMessage("Could not find drop box '" + sDropBoxName + "'", 0);
					break;
				}
			}
			WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() complete", 0);
			return "";
		}

		public string SetDropBoxWithFilters(string sDropBoxName, string sSelectedValue, string sFilter1, string sFilter2, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() accessed", 0);
			int flag = -1;
			bool DropBoxFound = false;
			while ( flag == -1 )
			{
				HTMLDocument htmldoc = (HTMLDocument)this.ieMain.Document;
				IHTMLElementCollection elements = htmldoc.all;
				DropBoxFound = false;
				IEnumerator enumer = elements.GetEnumerator();
				while(enumer.MoveNext())
				{
					IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
					if ((HtmlElement.tagName.ToUpper().Equals("OPTION")) && (HtmlElement.outerHTML.ToUpper().IndexOf(" SELECTED") > 0) && (HtmlElement.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0))
					{
						DropBoxFound = true;
						WriteCaptureLogMessage("Found drop box '" + sDropBoxName + "'", 0);
						// Both filters must appear in the trimmed option text, each after position
						// 0.
						if(HtmlElement.innerText.Trim().ToUpper().StartsWith(sSelectedValue.Trim().ToUpper()) && (HtmlElement.innerText.Trim().ToUpper().IndexOf(sFilter1.Trim().ToUpper()) > 0) && (HtmlElement.innerText.Trim().ToUpper().IndexOf(sFilter2.Trim().ToUpper()) > 0))
						{
							WriteCaptureLogMessage("Found option '" + sSelectedValue + "' with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
							WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() complete", 0);
							return HtmlElement.innerHTML;
						}
						// If we cannot find innerText then the walk ends: looping again would find it again
						//
						else if (HtmlElement.innerText.Trim().Length == 0)
						{
							DropBoxFound = false;
							break;
						}
						else
							HtmlElement.outerText = "";
					}
				}
				// The loop exits this way only when the last pass found no selected option in the
				// box.
				if(!DropBoxFound) break;
			}
			// This means that we couldn't find the box!
			//
			if(DropBoxFound)
			{
				WriteCaptureLogMessage("Could not find options '" + sSelectedValue + "' with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
			}
			else
			{
				WriteCaptureLogMessage("Could not find options '" + sSelectedValue + "' with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
			}
			WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() complete", 0);
			return "";
		}

		public void ExecuteCommand(string CommandToExecute, bool bWait)
		{
			((mshtml.HTMLDocument)this.ieMain.Document).execCommand(CommandToExecute,false,null);
			if (bWait)
			{
				// The result of WaitForPage is discarded here and in OpenUrl.
				WaitForPage();
			}
		}

		public void OpenUrl(string sUrlToOpen, bool bWait)
		{
			((mshtml.HTMLDocument)this.ieMain.Document).open(sUrlToOpen,null,null,null);
			if (bWait)
			{
				WaitForPage();
			}
		}

		public void CheckToClickCheckbox(string CheckName, bool Wait)
		{
			WriteCaptureLogMessage("IE Driver method CheckToClickCheckbox() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection Checkboxes = htmldoc.all;
			IEnumerator enumer = Checkboxes.GetEnumerator();
			while(enumer.MoveNext())
			{
				IHTMLElement Check = (IHTMLElement)enumer.Current;
				if (Check.tagName.Equals("INPUT"))
				{
					string CheckOuterHTML = Check.outerHTML;
					// This is a case-sensitive substring test on outerHTML, after position 0. Any
					// INPUT type matches, not only checkboxes.
					if (CheckOuterHTML.IndexOf(CheckName) > 0)
					{
						//click the checkbox
						WriteCaptureLogMessage("Found check box '" + CheckOuterHTML + "', clicking it", 0);
						// Every matching input is clicked, not just the first. Clicking an already
						// checked box clears it.
						Check.click();
						if (Wait)
						{
							WaitForPage();
							System.Threading.Thread.Sleep(2000);
						}
					}
				}
			}
			WriteCaptureLogMessage("IE Driver method CheckToClickCheckbox() complete", 0);
		}

		public bool CheckPageForError(string szError)
		{
			WriteCaptureLogMessage("IE Driver method CheckPageForError() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			WriteCaptureLogMessage("Searching for error string '" + szError + "'", 0);
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				// document.all includes HTML and BODY, so text anywhere on the page matches. The
				// test is case-insensitive, and an empty szError matches the first element with
				// text.
				if(HtmlElement.innerText != null && HtmlElement.innerText.ToUpper().IndexOf(szError.ToUpper()) >= 0)
				{
					WriteCaptureLogMessage("Found error string '" + szError + "'", 0);
					WriteCaptureLogMessage("IE Driver method CheckPageForError() complete", 0);
					return true;
				}
			}
			WriteCaptureLogMessage("Error string '" + szError + "' was not found", 0);
			WriteCaptureLogMessage("IE Driver method CheckPageForError() complete", 0);
			return false;
		}

		public bool CheckPageForMessage(string szMessage)
		{
			WriteCaptureLogMessage("IE Driver method CheckPageForMessage() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			WriteCaptureLogMessage("Searching for message string '" + szMessage + "'", 0);
			while(enumer.MoveNext()){
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if(HtmlElement.innerText != null && HtmlElement.innerText.ToUpper().IndexOf(szMessage.ToUpper()) >= 0)
				{
					WriteCaptureLogMessage("Found message string '" + szMessage + "'", 0);
					WriteCaptureLogMessage("IE Driver method CheckPageForMessage() complete", 0);
					return true;
				}
			}
			WriteCaptureLogMessage("Message string '" + szMessage + "' was not found", 0);
			WriteCaptureLogMessage("IE Driver method CheckPageForMessage() complete", 0);
			return false;
		}
		
		public void GetFileNames(string[] FileNames, string[] FileTypes)
		{
			WriteCaptureLogMessage("IE Driver method GetFileNames() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			WriteCaptureLogMessage("Searching for file names for download types", 0);
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					// FileNames must have room for every match. count grows once per matching file
					// type, so an anchor that matches two types is stored twice, and writing past
					// the array's end throws IndexOutOfRangeException.
					foreach (string s in FileTypes)
					{
						// Null entries are skipped, so FileTypes can be a partly filled array.
						// Slots in FileNames past the last match are left as they were.
						if (s != null)
						{
							if ((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0)
							{
								WriteCaptureLogMessage("Found file name '" + HtmlElement.outerHTML + "'", 0);
								// This overload stores the whole outerHTML. The Exact variants
								// store the innerHTML.
								FileNames[count] = HtmlElement.outerHTML;
								++count;
							}
						}
					}
				}
			}
			WriteCaptureLogMessage("IE Driver method GetFileNames() complete", 0);
		}

		public void GetExactFileNames(string[] FileNames, string[] FileTypes)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in FileTypes)
					{
						if (s != null)
						{
							if ((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0)
							{
								FileNames[count] = (HtmlElement.innerHTML);
								++count;
							}
						}
					}
				}
			}
		}
        
		public void GetFileNamesAndLinks(string[] FileNames, string[] FileLinks, string[] FileTypes)
		{
			WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in FileTypes)
					{
						if (s != null)
						{
							if ((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0)
							{
								// We got the file name!
								//
								WriteCaptureLogMessage("Found file name '" + HtmlElement.innerHTML + "'", 0);
								FileNames[count] = (HtmlElement.innerHTML);
								// FileNames and FileLinks are parallel. Index n in both arrays
								// describes the same anchor.
								FileLinks[count] = (HtmlElement.outerHTML);
								++count;
							}
						}
					}
				}
			}
			WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() complete", 0);
		}

		/// <summary>
		/// A filter method for getting file names, uses interactive file types to get more specific results.
		/// </summary>
		public void GetFileNamesAndLinksWithFilter(string[] sFileNames, string[] sFileLinks, string[] sFileTypes, string sFilter)
		{
			WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in sFileTypes)
					{
						if (s != null)
						{
							if ((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0)
							{
								// The filter must appear after position 0 of the anchor's
								// outerHTML, case-insensitive.
								if ((HtmlOuterHTML.ToUpper()).IndexOf(sFilter.ToUpper()) > 0)
								{
									// We got the file name!
									//
									WriteCaptureLogMessage("Found file name '" + HtmlElement.innerHTML + "'", 0);
									sFileNames[count] = (HtmlElement.innerHTML);
									sFileLinks[count] = (HtmlElement.outerHTML);
									++count;
								}
							}
						}
					}
				}
			}
			WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() complete", 0);
		}

		/// <summary>
		/// A filter method for getting file names, used interactive file types to remove the non-specific results.
		/// </summary>
		public void GetFileNamesAndLinksWithoutFilter(string[] sFileNames, string[] sFileLinks, string[] sFileTypes, string sFilter)
		{
			WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in sFileTypes)
					{
						if (s != null)
						{
							if ((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0)
							{
								if ((HtmlOuterHTML.ToUpper()).IndexOf(sFilter.ToUpper()) < 0)
								{
									// We got the file name!
									//
									WriteCaptureLogMessage("Found file name '" + HtmlElement.innerHTML + "'", 0);
									sFileNames[count] = (HtmlElement.innerHTML);
									sFileLinks[count] = (HtmlElement.outerHTML);
									++count;
								}
							}
						}
					}
				}
			}
			WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() complete", 0);
		}

		public void GetExclusiveFileNames(string[] FileNames, string[] FileTypes, string ExcludeLabel)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in FileTypes)
					{
						if (s != null)
						{
							// An empty ExcludeLabel is found at index 0 in every anchor, so
							// nothing is stored.
							if (((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0) && ((HtmlOuterHTML.ToUpper()).IndexOf(ExcludeLabel.ToUpper()) < 0))
							{
								FileNames[count] = (HtmlElement.outerHTML);
								++count;
							}
						}
					}
				}
			}
		}

		public void GetExactExclusiveFileNames(string[] FileNames, string[] FileTypes, string ExcludeLabel)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if (((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in FileTypes)
					{
						if (s != null)
						{
							if (((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0) && ((HtmlOuterHTML.ToUpper()).IndexOf(ExcludeLabel.ToUpper()) < 0))
							{
								FileNames[count] = (HtmlElement.innerHTML);
								++count;
							}
						}
					}
				}
			}
		}

		public void GetFilteredFileNamesByAnchor(string[] FileNames, string[] FileTypes, string ExcludeLabel)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if(((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in FileTypes)
					{
						if (s != null)
						{
							if (((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0) && ((HtmlOuterHTML.ToUpper()).IndexOf(ExcludeLabel.ToUpper()) < 0))
							{
								FileNames[count] = (HtmlElement.innerHTML);
								++count;
							}
						}
					}
				}
			}
		}

		public void GetFilteredFileNamesByBoldText(string[] FileNames, string[] FileTypes, string ExcludeLabel)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				// This scans B elements rather than anchors. The type and exclusion tests are the
				// same.
				if(((HtmlElement.tagName.ToUpper()).Equals("B")))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					foreach (string s in FileTypes)
					{
						if (s != null)
						{
							if (((HtmlOuterHTML.ToUpper()).IndexOf(s.ToUpper()) > 0) && ((HtmlOuterHTML.ToUpper()).IndexOf(ExcludeLabel.ToUpper()) < 0))
							{
								FileNames[count] = (HtmlElement.innerHTML);
								++count;
							}
						}
					}
				}
			}
		}

		public void GetFileNamesByAnchorAndRange(string[] sFileNames, string[] sFileTypes, string[] sRange)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if(((HtmlElement.tagName.ToUpper()).Equals("A")))
				{
					string HtmlInnerHTML = HtmlElement.innerHTML;
					foreach (string s in sFileTypes)
					{
						if (s != null)
						{
							if ((HtmlInnerHTML.ToUpper()).IndexOf(s.ToUpper()) >= 0)
							{
								// One entry is stored for each type-and-range pair found in the
								// same anchor. An anchor matching one type and two ranges is
								// stored twice.
								foreach(string r in sRange)
								{
									if(r != null)
									{
										if ((HtmlInnerHTML.ToUpper()).IndexOf(r.ToUpper()) >= 0)
										{
											sFileNames[count] = HtmlInnerHTML;
											++count;
										}
									}
								}
							}
						}
					}
				}
			}
		}

		public void GetFileNamesByTableAndRange(string[] sFileNames, string[] sFileTypes, string[] sRange)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			int count = 0;
			bool filetype = false;
			string HtmlInnerHTML = "";
			string HtmlInnerText = "";
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				// This is a small state machine. An anchor whose innerHTML contains a file type
				// arms it and keeps that anchor's text. Further anchors are ignored until a TD is
				// reached.
				if(((HtmlElement.tagName.ToUpper()).Equals("A")) && (!filetype))
				{
					HtmlInnerHTML = HtmlElement.innerHTML;
					HtmlInnerText = HtmlElement.innerText;
					foreach (string s in sFileTypes)
					{
						if (s != null)
						{
							if ((HtmlInnerHTML.ToUpper()).IndexOf(s.ToUpper()) >= 0)
							{
								filetype = true;
							}
						}
					}
				}
				// document.all lists elements in source order with parents before children, so the
				// cell tested is the next TD after the anchor, not the one that holds it. The
				// stored value is the anchor's text, not the cell's.
				if(((HtmlElement.tagName.ToUpper()).Equals("TD")) && filetype)
				{
					HtmlInnerHTML = HtmlElement.innerHTML;
					foreach(string r in sRange)
					{
						if(r != null)
						{
							if ((HtmlInnerHTML.ToUpper()).IndexOf(r.ToUpper()) >= 0)
							{
								sFileNames[count] = HtmlInnerText;
								++count;
							}
						}
					}
					HtmlInnerHTML = "";
					HtmlInnerText = "";
					// The state is cleared whether or not a range matched, so each armed anchor
					// gets exactly one cell checked.
					filetype = false;
				}
			}
		}

		public string GetBoldTextContentsInParagraph(string sFilter)
		{
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			IEnumerator enumer = elements.GetEnumerator();
			bool bfound = false;
			while(enumer.MoveNext())
			{
				IHTMLElement HtmlElement = (IHTMLElement)enumer.Current;
				if(((HtmlElement.tagName.ToUpper()).Equals("P")) && (!bfound))
				{
					string HtmlOuterHTML = HtmlElement.outerHTML;
					if (HtmlOuterHTML != null)
					{
						if ((HtmlOuterHTML.ToUpper()).IndexOf(sFilter.ToUpper()) > 0)
						{
							bfound = true;
						}
					}
				}
				// Any B after the matching paragraph in source order is returned, even one outside
				// that paragraph. Without a matching P the result is "".
				if(((HtmlElement.tagName.ToUpper()).Equals("B")) && bfound)
				{
					return HtmlElement.innerHTML;
				}
			}
			return "";
		}

		public bool SubmitFormByName(string sFormName, bool bWait)
		{
			
			WriteCaptureLogMessage("IE Driver method SubmitFormByName() accessed", 0);
			string szOrigURL;
			string szNewURL;
			HTMLFormElement HtmlForm = (HTMLFormElement)(((HTMLDocument)this.ieMain.Document).all.item(sFormName, 0));

			// Get the current URL
			//
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);
			
			WriteCaptureLogMessage("Submitting form '" + sFormName + "'", 0);
			// HTMLFormElement.submit() does not raise the form's onsubmit handlers.
			HtmlForm.submit();

			// Check if the current screen is a new one
			//
			if (bWait == true)
			{
				// Wait for the page to Load
				//
				if (!WaitForPage())
				{
					// Check if the form submit succeeded, then timed out
					//
					WriteCaptureLogMessage("WaitForPage() timed out for ClickButton()", 0);
					szNewURL = GetLocationUrl();
					WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

					// An unexpected timeout occurred, currently stuck in 
					// new URL, so refresh to original URL to avoid 
					// an unstable state and break out of the loop
					//
					if (szNewURL.Equals(szOrigURL) == false)
					{
						WriteCaptureLogMessage("Attempting to refresh page", 0);
						Stop();
						if (Refresh(true))
						{
							WriteCaptureLogMessage("Refresh successful", 0);	
						}
						else
						{
							WriteCaptureLogMessage("Page cannot currently load", 0);
							return false;
						}
					}
					else
					{
						// Else we are in a submit error
						// Try to re-submit once and if it fails
						// break the cycle.
						//
						WriteCaptureLogMessage("Attempting to re-submit form", 0);
						HtmlForm.submit();
						if (WaitForPage())
						{
							WriteCaptureLogMessage("Page loaded successfully", 0);	
						}
						else
						{
							WriteCaptureLogMessage("Page cannot currently load", 0);
							return false;
						}
					}
				}

				// Sleep a couple more seconds to see if the screen is finished loading
				//
				System.Threading.Thread.Sleep(2000);
			}

			WriteCaptureLogMessage("IE Driver method SubmitFormByName() complete", 0);
			return true;

		}

		public bool SubmitFormByLegend(string sLegend, bool bWait)
		{
			WriteCaptureLogMessage("IE Driver method SubmitFormByLegend() accessed", 0);
			mshtml.HTMLDocument htmldoc = (mshtml.HTMLDocument)this.ieMain.Document;
			IHTMLElementCollection elements = htmldoc.all;
			string szOrigURL;
			string szNewURL;
			bool bSuccess = false;

			// Get the current URL
			//
			szOrigURL = GetLocationUrl();
			szNewURL = szOrigURL;
			WriteCaptureLogMessage("Original URL is " + szOrigURL, 0);

			foreach(IHTMLElement HtmlElement in elements)
			{
				// This matches the first form whose innerHTML contains sLegend, case-insensitive.
				// No match returns false.
				if ((HtmlElement is HTMLFormElementClass) && HtmlElement != null && HtmlElement.innerHTML.ToUpper().IndexOf(sLegend.ToUpper()) >= 0)
				{
					WriteCaptureLogMessage("Submitting form element with the legend '" + sLegend + "'", 0);
					HTMLFormElement htmlForm = (HTMLFormElement)HtmlElement;
					htmlForm.submit();
					bSuccess = true;
					// Check if the current screen is a new one
					//
					if (bWait == true)
					{
						// Wait for the page to Load
						//
						if (!WaitForPage())
						{
							// Check if the form submit succeeded, then timed out
							//
							WriteCaptureLogMessage("WaitForPage() timed out for ClickButton()", 0);
							szNewURL = GetLocationUrl();
							WriteCaptureLogMessage("Current URL is " + szNewURL, 0);

							// An unexpected timeout occurred, currently stuck in 
							// new URL, so refresh to original URL to avoid 
							// an unstable state and break out of the loop
							//
							if (szNewURL.Equals(szOrigURL) == false)
							{
								WriteCaptureLogMessage("Attempting to refresh page", 0);
								Stop();
								if (Refresh(true))
								{
									WriteCaptureLogMessage("Refresh successful", 0);	
								}
								else
								{
									WriteCaptureLogMessage("Page cannot currently load", 0);
									return false;
								}
							}
							else
							{
								// Else we are in a submit error
								// Try to re-submit once and if it fails
								// break the cycle.
								//
								WriteCaptureLogMessage("Attempting to re-submit form", 0);
								htmlForm.submit();
								if (WaitForPage())
								{
									WriteCaptureLogMessage("Page loaded successfully", 0);	
								}
								else
								{
									WriteCaptureLogMessage("Page cannot currently load", 0);
									return false;
								}
							}
						}

						// Sleep a couple more seconds to see if the screen is finished loading
						//
						System.Threading.Thread.Sleep(2000);
					}
					// Only one form is ever submitted. bSuccess stays true even when the recovery
					// step needed a refresh.
					break;
				}
			}
			WriteCaptureLogMessage("IE Driver method SubmitFormByLegend() complete", 0);
			return bSuccess;
		}
		
		public void SubmitFormThatEditBoxIsIn(string EditboxName)
		{
			HTMLInputElement Editbox = this.GetElement(EditboxName);
			IHTMLFormElement form = Editbox.form;
            if (form != null)
            {
                form.submit();
            }
			// The wait runs even when the edit box has no form and nothing was submitted.
			this.WaitForPage();
		}

		private IHTMLDocument2 Document2FromFrameList(ArrayList FrameList)
		{
			IHTMLDocument2 htmldoc = (IHTMLDocument2)this.ieMain.Document;
			// Frames are followed from the top document down, one name or index per entry. An
			// empty list returns the top document. {"top","main"} yields the document of frame
			// "main" inside frame "top".
			foreach (object FrameName in FrameList)
			{
				object Frame = FrameName;
				htmldoc = ((IHTMLWindow2)htmldoc.frames.item(ref Frame)).document;
			}
			return htmldoc;
		}

		public void EditBoxInFrameSet(ArrayList FrameList, string Editboxname, string Value)
		{
			HTMLInputElement editbox = (HTMLInputElement)(this.Document2FromFrameList(FrameList).all.item(Editboxname, 0));
			editbox.value = Value;
		}

		public void FormInFrameSubmit(ArrayList FrameList, string FormName)
		{
			HTMLFormElement Form = (HTMLFormElement)(this.Document2FromFrameList(FrameList).all.item(FormName, 0));
			Form.submit();
		}

		public void DownloadFile(string sUri, string sFilePath)
		{
			WebClient wcDownload = new WebClient();
			// The download is synchronous and overwrites sFilePath. Network errors come back as
			// exceptions.
			wcDownload.DownloadFile(sUri, sFilePath);
		}

		public void UploadFile(string sUri, string sFilePath)
		{
			WebClient wcUpload = new WebClient();
			// WebClient.UploadFile with no method argument sends the file with POST.
			wcUpload.UploadFile(sUri, sFilePath);
		}
	}
}
