/*
 * Drives a Windows Forms WebBrowser control so callers can script web pages: navigate, wait for
 * loads, find elements, click them, fill inputs, pick drop-down options, submit forms, collect
 * anchor links into lists or hashtables, and save page text to files. Almost every page method
 * reads the control's current DomDocument as an MSHTML document on each call, so it acts on
 * whatever page is loaded at that moment. Frame variants first walk a list of frame names down to
 * a nested document. Nearly every step is logged through WriteCaptureLogMessage to an
 * XmlTextWriter that must be supplied by the second constructor or InitializeCaptureLog, or
 * nothing is recorded. The wait methods pump the message loop while System.Timers callbacks log
 * progress and, in WaitForPage, set a shared cancel flag. Other helpers transfer files over HTTP,
 * find other browser windows through ShellWindows, get a document from a window handle, and
 * deserialize a length-prefixed Base64 payload.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.IO;
using System.Net;
using System.Timers;
using System.Runtime.Serialization.Formatters.Binary;
using mshtml;
using SHDocVw;
using Timer = System.Timers.Timer;
using IDataObject = System.Windows.Forms.IDataObject;
using WebBrowser = System.Windows.Forms.WebBrowser;


namespace WebEcs
{
  public partial class WebDriver
  {
    #region Enum_Declares

    /// <summary>
    /// Navigation flags whose values are distinct powers of two, so several can be combined with
    /// bitwise OR into a single flags value.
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
      navNewWindowsManaged = 0x0100,
      navUntrustedForDownload = 0x0200,
      navTrustedForActiveX = 0x0400,
      navOpenInNewTab = 0x0800,
      navOpenBackgroundTab = 0x1000,
      navKeepWordWheelText = 0x2000
    }

    #endregion Enum_Declares

    #region Variable_Declares

    /// <summary>
    /// The hosted browser control that every page method reads through. It is assigned by a
    /// constructor, and every DOM lookup goes through whatever page it currently shows.
    /// </summary>
    private WebBrowser webMain;
    /// <summary>
    /// Public log sink. When it is null, WriteCaptureLogMessage drops messages without error. The
    /// writer object itself serves as the lock, so timer-thread callbacks and the caller's thread
    /// do not interleave entries.
    /// </summary>
    public XmlTextWriter IedXmlCaptureWriter;

    /// <summary>
    /// Element name used for each entry written to the capture log.
    /// </summary>
    private const string IED_LOG_MESSAGE = "IedMessage";
    /// <summary>
    /// Fixed location of the activity file. WriteActivityFile creates it only when it does not
    /// already exist, so the file keeps the first message written after it was last removed.
    /// </summary>
    private const string IED_ACTIVITY_FILE = "c:\\norrimex\\ecs\\WebEcsActivity.ccs";
    /// <summary>
    /// Element name of the single entry written into the activity file.
    /// </summary>
    private const string IED_ACTIVITY_MESSAGE = "ActMessage";

    /// <summary>
    /// Cancel flag shared between threads. OnCancelTimer sets it from a thread-pool timer callback,
    /// and the WaitForPage loop polls it. WaitForPage clears it after acting on it so the next wait
    /// starts clean.
    /// </summary>
    private bool bWaitTimerCanceled;

    #endregion Variable_Declares

    #region MiscControlMethods

    /// <summary>
    /// Managed view of the COM command-target interface. ComImport, the interface id and the
    /// IUnknown layout let the MSHTML document object be cast to it so numbered commands can be
    /// sent through Exec. The method order must match the native vtable, with QueryStatus first and
    /// Exec second.
    /// </summary>
    [ComImport, Guid("b722bccb-4e68-101b-a2bc-00aa00404770"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IOleCommandTarget
    {
      /// <summary>
      /// Declared first so that Exec occupies the second vtable slot. prgCmds is marshalled as a C
      /// array whose length is read from parameter index 1, which is cCmds.
      /// </summary>
      void QueryStatus(ref Guid pguidCmdGroup,
                       uint cCmds,
                       [MarshalAs(UnmanagedType.LPArray,SizeParamIndex= 1)]
                         OLECMD[] prgCmds,
                       ref OLECMDTEXT CmdText);
      /// <summary>
      /// Sends command nCmdId in the group named by pguidCmdGroup. nCmdExecOpt carries the
      /// execution option, and pvaIn and pvaOut are VARIANT arguments passed by reference.
      /// </summary>
      void Exec(ref Guid pguidCmdGroup,
                uint nCmdId,
                uint nCmdExecOpt,
                ref object pvaIn,
                ref object pvaOut);
    }

    /// <summary>
    /// Mirrors the native pair of a command id and its status flags, which QueryStatus fills in.
    /// </summary>
    public struct OLECMD
    {
      public uint cmdID;
      public uint cmdf;
    }

    /// <summary>
    /// Sequential Unicode layout so the fields line up with the native text structure. The
    /// marshaller treats the last field as an inline fixed-size character buffer of 100.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet= CharSet.Unicode)]
    public struct OLECMDTEXT
    {
      public uint cmdtextf;
      public uint cwActual;
      public uint cwBuf;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst= 100)]
      public char rgwz;
    }

    /// <summary>
    /// Command ids passed as uint to Exec together with cmdGuid. Each value must match the id
    /// expected in that command group: Find 1, ViewSource 2, Options 3.
    /// </summary>
    private enum MiscCommandTarget
    {
      Find= 1,
      ViewSource= 2,
      Options= 3
    }

    /// <summary>
    /// Returns the loaded page as an MSHTML HTMLDocument. Any failure, such as no document being
    /// loaded or the DOM not being an HTMLDocument, is replaced by a generic Exception with a fixed
    /// message. The original exception type and message are not passed on.
    /// </summary>
    private HTMLDocument GetDocument()
    {
      try
      {
        return (HTMLDocument)webMain.Document.DomDocument;
      }
      catch
      {
        // This fixed message is what ViewSource and Find end up writing to the log when no usable
        // document is present.
        throw new Exception("Cannot retrieve the document from the WebBrowser control");
      }
    }

    /// <summary>
    /// Opens the source view by sending the ViewSource command with option 1 through the document's
    /// command target. Failures, including the one raised by GetDocument, are logged instead of
    /// thrown, so callers cannot tell whether the view opened.
    /// </summary>
    public void ViewSource()
    {
      // Exec takes both VARIANT arguments by ref, so a variable is needed. This single boxed
      // placeholder is passed as both the input and the output argument.
      object o = new object();
      try
      {
        ((IOleCommandTarget)GetDocument()).Exec(
            ref cmdGuid,
            (uint)MiscCommandTarget.ViewSource,
            1,
            ref o,
            ref o);
      }
      catch (Exception ex)
      {
        WriteCaptureLogMessage("ViewSource() " + ex.Message, 0);
      }
    }

    /// <summary>
    /// Follows the same path as ViewSource but sends command id 1 to open the page's find dialog.
    /// Errors are logged, not thrown.
    /// </summary>
    public void Find()
    {
      object o = new object();
      try
      {
        ((IOleCommandTarget)GetDocument()).Exec(
            ref cmdGuid,
            (uint)MiscCommandTarget.Find,
            1,
            ref o,
            ref o);
      }
      catch (Exception ex)
      {
        WriteCaptureLogMessage("Find() " + ex.Message, 0);
      }
    }

    /// <summary>
    /// Sends the Options command with option 0. Unlike ViewSource and Find, any exception here is
    /// swallowed with no log entry.
    /// </summary>
    public void InternetOptions()
    {
      object o = new object();
      try
      {
        ((IOleCommandTarget)GetDocument()).Exec(
            ref cmdGuid,
            (uint)MiscCommandTarget.Options,
            0,
            ref o,
            ref o);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Command group identifier passed by ref to every Exec call in this class. It has to stay a
    /// mutable field, because C# does not allow a readonly field to be passed by ref outside a
    /// constructor.
    /// </summary>
    Guid cmdGuid = new Guid("ED016940-BD5B-11CF-BA4E-00C04FD70816");

    #endregion MiscControlMethods

    #region Constructors/Destructors

    /// <summary>
    /// Creates a private control that is not placed on any form, and leaves the log writer null.
    /// Logging stays off until InitializeCaptureLog supplies a writer.
    /// </summary>
    public WebDriver()
    {
      webMain = new WebBrowser();
    }

    /// <summary>
    /// Wraps a control created elsewhere, usually one hosted on a form, together with the log
    /// writer. A null writer is allowed and simply disables logging.
    /// </summary>
    public WebDriver(WebBrowser ieBrowser, XmlTextWriter XmlCaptureWriter)
    {
      webMain = ieBrowser;
      IedXmlCaptureWriter = XmlCaptureWriter;
    }

    ~WebDriver()
    {
    }

    #endregion Constructors/Destructors

    #region LogMethods

    //===============================================
    // Initialize xml logfile
    // Desc: sets the xml writer used to track
    // ied activity.
    //===============================================
    public void InitializeCaptureLog(XmlTextWriter XmlCaptureWriter)
    {
      // Swaps the log sink for later messages. Passing null turns logging off, because
      // WriteCaptureLogMessage returns early on a null writer.
      IedXmlCaptureWriter = XmlCaptureWriter;
    }

    //=======================================================
    // Desc: Writes errors out to log file
    //=======================================================
    public void WriteCaptureLogMessage(string szLogMessage, int iMode)
    {
      // With no writer configured, the message is dropped and the call returns without error.
      if (IedXmlCaptureWriter == null)
      {
        return;
      }

      // Prefixes each entry with the local long time in brackets. In an en-US culture the entry
      // text looks like "[3:04:05 PM] Attempting to access URL ...".
      string szTimeStamp = "[" + DateTime.Now.ToLongTimeString() + "] ";

      // The timer callbacks in the wait methods run on thread-pool threads and log at the same
      // time as the caller. Locking on the shared writer keeps each element write and flush
      // together.
      lock (IedXmlCaptureWriter)
      {
        // Writes one IedMessage element per call. The writer must already be at a point where an
        // element is allowed, for example inside a root element opened by whoever created it.
        IedXmlCaptureWriter.WriteElementString(IED_LOG_MESSAGE, szTimeStamp + szLogMessage);
        // Flushing after every entry keeps the log on disk current even if the process stops
        // abruptly during a long wait.
        IedXmlCaptureWriter.Flush();
      }
    }

    /// <summary>
    /// Write-once marker file used by the wait timers. It returns without writing when the file
    /// exists. A missing directory makes the XmlTextWriter constructor throw, and that exception
    /// reaches the caller, including a timer callback.
    /// </summary>
    public void WriteActivityFile(string szMessage)
    {
      // if the file exists, don't overwrite it
      if (File.Exists(IED_ACTIVITY_FILE))
      {
        // Returning here means repeated OnWaitTimer ticks cost only a File.Exists check once the
        // first message is on disk.
        return;
      }

      // write the message to the activity file
      XmlTextWriter XmlIedActWriter = new XmlTextWriter(IED_ACTIVITY_FILE, null);
      // Indentation affects layout only. The document holds a single element, for example an
      // ActMessage element containing "Web page loading".
      XmlIedActWriter.Formatting = Formatting.Indented;

      // No XML declaration is written, because WriteStartDocument is not called, so the file
      // contains just this one element.
      XmlIedActWriter.WriteElementString(IED_ACTIVITY_MESSAGE, szMessage);
      // Closing flushes the element to disk and releases the file, so the next File.Exists check
      // sees it and later calls leave it untouched.
      XmlIedActWriter.Close();
    }

    #endregion LogMethods

    #region VariousMethods

    public int GetIeHandle()
    {
      return 0;
    }

    /// <summary>
    /// Exposes the wrapped control itself, so callers can attach events, host it on a form, or use
    /// members this class does not wrap.
    /// </summary>
    public WebBrowser GetWebBrowser()
    {
      return webMain;
    }

    public void Quit()
    {
    }

    /// <summary>
    /// Passes straight through to the control. Stop cancels any pending navigation, so a wait loop
    /// running afterwards sees the resulting ready state.
    /// </summary>
    public void Stop()
    {
      webMain.Stop();
    }

    /// <summary>
    /// Reloads the current page asynchronously. Callers normally follow this with one of the wait
    /// methods before reading the DOM again.
    /// </summary>
    public void Refresh()
    {
      webMain.Refresh();
    }

    /// <summary>
    /// The control reports through a bool whether a history entry existed. That value is discarded
    /// here, so a call with no history does nothing and gives no signal.
    /// </summary>
    public void GoBack()
    {
      webMain.GoBack();
    }

    /// <summary>
    /// Same as GoBack but moves forward. The control's bool result is also discarded.
    /// </summary>
    public void GoForward()
    {
      webMain.GoForward();
    }

    public string GetLocationUrl()
    {
      // Reads the address from the loaded document. Before any document exists, webMain.Document
      // is null and this throws NullReferenceException.
      return webMain.Document.Url.AbsoluteUri;
    }

    public string GetLocationName()
    {
      // Returns the loaded document's title. It has the same requirement as GetLocationUrl: a
      // document must already be present.
      return webMain.Document.Title;
    }

    public void MakeVisible(bool Visible)
    {
      // Shows or hides the control. It has no effect on loading or DOM access.
      webMain.Visible = Visible;
    }

    /// <summary>
    /// Navigate only starts an asynchronous load and returns at once, so this always reports true.
    /// Callers must follow it with WaitForPageLoad, WaitForPage or CheckAndWaitForPageRefresh
    /// before reading the new page.
    /// </summary>
    public bool NavigateToUrl(string sUrl)
    {
      WriteCaptureLogMessage("IE Driver method NavigateToUrl() accessed", 0);

      WriteCaptureLogMessage("Attempting to access URL '" + sUrl + "'", 0);

      // The call returns before any content arrives. The "complete" entry that follows marks the
      // method returning, not the page finishing.
      webMain.Navigate(sUrl);

      WriteCaptureLogMessage("IE Driver method NavigateToUrl() complete", 0);

      return true;
    }

    /// <summary>
    /// Calls document.open on the current DOM with the URL as its first argument. The `as` cast
    /// gives null when the DOM is not an HTMLDocument, and that shows up as a
    /// NullReferenceException on the same statement.
    /// </summary>
    public void OpenUrl(string sUrlToOpen)
    {
      // open the specified URL
      (webMain.Document.DomDocument as HTMLDocument).open(sUrlToOpen, null, null, null);
    }

    #endregion VariousMethods

    #region WebBrowserControlMethods

    /// <summary>
    /// Waits until the control reports Complete and not busy, with no time limit. It returns only
    /// when the page settles. A repeating 5-second timer meanwhile logs progress and tries to
    /// create the activity file.
    /// </summary>
    public void WaitForPageLoad()
    {
      WriteCaptureLogMessage("IE Driver method WaitForPageLoad() accessed", 0);

      // System.Timers raises Elapsed on a thread-pool thread, so OnWaitTimer runs alongside this
      // loop. This is why WriteCaptureLogMessage locks the writer.
      Timer tmrElapsed = new Timer();

      tmrElapsed.Elapsed += new ElapsedEventHandler(OnWaitTimer);
      // AutoReset defaults to true, so the callback repeats every 5000 ms. For example, a load
      // that takes 12 seconds produces two "Waiting" log entries.
      tmrElapsed.Interval = 5000;
      tmrElapsed.Start();

      // The loop exits only when both conditions hold: the ready state is Complete and the control
      // no longer reports busy.
      while (webMain.ReadyState != WebBrowserReadyState.Complete || webMain.IsBusy == true)
      {
        // DoEvents processes pending window messages on this thread. The control uses those
        // messages to advance the load, so this loop must run on the thread that owns the control.
        Application.DoEvents();
      }

      // Stops the periodic progress callbacks once the page has settled. Its handler stays
      // attached to this local timer.
      tmrElapsed.Stop();

      WriteCaptureLogMessage("IE Driver method WaitForPageLoad() complete", 0);
    }

    /// <summary>
    /// Bounded version of WaitForPageLoad. It returns true when the page settles. If the page has
    /// not settled when the one-shot 60-second timer fires, it returns false, after the loop next
    /// notices the flag that timer sets.
    /// </summary>
    public bool WaitForPage()
    {
      WriteCaptureLogMessage("IE Driver method WaitForPage() accessed", 0);

      Timer tmrElapsed = new Timer();

      tmrElapsed.Elapsed += new ElapsedEventHandler(OnWaitTimer);
      tmrElapsed.Interval = 5000;
      tmrElapsed.Start();

      Timer tmrCancelWait = new Timer();

      tmrCancelWait.Elapsed += new ElapsedEventHandler(OnCancelTimer);
      // Fires once, 60000 ms after starting, because AutoReset is false. For example, a page still
      // busy at 60 seconds makes the method return false, while one that finishes at 59 seconds
      // returns true.
      tmrCancelWait.Interval = 60000;
      tmrCancelWait.AutoReset = false;
      tmrCancelWait.Start();

      while (webMain.ReadyState != WebBrowserReadyState.Complete || webMain.IsBusy == true)
      {
        // Messages are pumped before the flag check, so the cancel is noticed on the first pass
        // after OnCancelTimer sets it.
        Application.DoEvents();

        // The flag is written by the timer thread and read here once per pass.
        if (bWaitTimerCanceled == true)
        {
          tmrElapsed.Stop();
          tmrCancelWait.Stop();
          // Cleared before returning so that a later WaitForPage call does not start out already
          // cancelled.
          bWaitTimerCanceled = false;

          WriteCaptureLogMessage("IE Driver method WaitForPage() canceled", 0);

          return false;
        }
      }

      // On success both timers are stopped. If the cancel timer has not fired yet, the shared flag
      // stays false for the next wait.
      tmrElapsed.Stop();
      tmrCancelWait.Stop();

      WriteCaptureLogMessage("IE Driver method WaitForPage() complete", 0);

      return true;
    }

    /// <summary>
    /// Periodic progress callback for both wait methods. It logs and asks for the activity file to
    /// be written, which only happens while the file does not exist.
    /// </summary>
    private void OnWaitTimer(object oSender, ElapsedEventArgs argElapsedEvent)
    {
      WriteCaptureLogMessage("Waiting for page to load/refresh ...", 0);
      WriteActivityFile("Web page loading");
    }

    /// <summary>
    /// One-shot timeout callback. It logs the failure and tries to write the activity file, then
    /// sets the flag last. The entries are therefore recorded before WaitForPage reacts and returns
    /// false.
    /// </summary>
    private void OnCancelTimer(object oSender, ElapsedEventArgs argElapsedEvent)
    {
      WriteCaptureLogMessage("Could not load the web page", 0);
      WriteActivityFile("Web page not loading, aborting wait operation");
      bWaitTimerCanceled = true;
    }

    /// <summary>
    /// Checks the control once per second, up to iWaitTimeInSeconds times, then once more after the
    /// loop. It returns true as soon as the page is Complete and not busy. It blocks with
    /// Thread.Sleep instead of pumping messages. For example, 5 means at most five checks about a
    /// second apart plus a final check. Zero or a negative value skips straight to the final check.
    /// </summary>
    public bool CheckAndWaitForPageRefresh(int iWaitTimeInSeconds)
    {
      WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() accessed", 0);

      for (int i = 0; i < iWaitTimeInSeconds; i++)
      {
        if (webMain.ReadyState == WebBrowserReadyState.Complete &&
            webMain.IsBusy == false)
        {
          WriteCaptureLogMessage("Refreshed, IE is ready", 0);
          WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
          return true;
        }
        // Sleep blocks the calling thread for one second between checks. Unlike the timer-based
        // waits, no window messages are processed here.
        System.Threading.Thread.Sleep(1000);
      }

      // The final check after the last sleep catches a page that settled during the last interval.
      // That case returns true and is logged as "Stationary".
      if (webMain.ReadyState != WebBrowserReadyState.Complete ||
          webMain.IsBusy == true)
      {
        WriteCaptureLogMessage("Time out waiting for refresh (wait time: " + iWaitTimeInSeconds + " seconds)", 0);
        WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
        return false;
      }

      WriteCaptureLogMessage("Stationary, IE is ready", 0);
      WriteCaptureLogMessage("IE Driver method CheckAndWaitForPageRefresh() complete", 0);
      return true;
    }

    #endregion WebBrowserControlMethods

    #region HtmlDocumentControlMethods

    #region HelperFunctions

    /// <summary>
    /// Finds the first element whose name or id matches, using document.all.item with index 0. The
    /// result is cast to HTMLInputElement, so a matching element that is not an input throws
    /// InvalidCastException. Used by the edit-box and ClickButton methods.
    /// </summary>
    private HTMLInputElement GetElement(string sElementName)
    {
      WriteCaptureLogMessage("IE Driver method GetElement() accessed", 0);

      HTMLDocument document = (HTMLDocument)webMain.Document.DomDocument;

      WriteCaptureLogMessage("IE Driver method GetElement() complete", 0);

      return ((HTMLInputElement)document.all.item(sElementName, 0));
    }

    /// <summary>
    /// Assigns the value directly, with no focus or click first. The lookup and cast follow the
    /// same rules as GetElement, so the name must resolve to an input element.
    /// </summary>
    public void SetElement(string sElementName, string sValue)
    {
      WriteCaptureLogMessage("IE Driver method SetElement() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;
      HTMLInputElement inp = (HTMLInputElement)doc.all.item(sElementName, 0);
      inp.value = sValue;

      WriteCaptureLogMessage("IE Driver method SetElement() complete", 0);
    }

    /// <summary>
    /// Looks up an element by id and retries up to ten more times, one second apart, before
    /// returning null. The document is captured once, so every retry searches that same document
    /// object. A missing element costs about ten seconds.
    /// </summary>
    public IHTMLElement GetElementById(string sElementId)
    {
      WriteCaptureLogMessage("IE Driver method GetElementById() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element = doc.getElementById(sElementId);

      // Example: an element that appears before the third lookup costs two sleeps, about two
      // seconds. If it never appears, ten sleeps pass and null is returned.
      for (int i = 0; element == null && i < 10; i++)
      {
        System.Threading.Thread.Sleep(1000);
        element = doc.getElementById(sElementId);
      }

      WriteCaptureLogMessage("IE Driver method GetElementById() complete", 0);

      return element;
    }
    
    /// <summary>
    /// Depends on GetElementById. If the element is still missing after the retries, the null
    /// result makes click throw NullReferenceException.
    /// </summary>
    public void ClickElementById(string sElementId)
    {
      WriteCaptureLogMessage("IE Driver method ClickElementById() accessed", 0);

      IHTMLElement element = GetElementById(sElementId);

      element.click();

      WriteCaptureLogMessage("IE Driver method ClickElementById() complete", 0);
    }

    /// <summary>
    /// Single pass over the elements with the given tag name, in document order. It returns the
    /// first whose outerText exactly equals sElementValue, or null when none does.
    /// </summary>
    private IHTMLElement GetElementByValueOnce(string sTagName, string sElementValue)
    {
      WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection Tags = doc.getElementsByTagName(sTagName);

      IEnumerator e = Tags.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        // Ordinal, case-sensitive equality. Any extra whitespace or a difference in case prevents
        // the match.
        if (element.outerText == sElementValue)
        {
          WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);
          return element;
        }
      }

      WriteCaptureLogMessage("IE Driver method GetElementByValueOnce() complete", 0);
      return null;
    }

    /// <summary>
    /// Runs up to 11 lookups, the first plus ten retries one second apart. Each lookup goes through
    /// GetElementByValueOnce, which reads DomDocument again, so a page replaced during the wait is
    /// searched from then on.
    /// </summary>
    protected IHTMLElement GetElementByValue(string sTagName, string sElementValue)
    {
      WriteCaptureLogMessage("IE Driver method GetElementByValue() accessed", 0);

      int iRetries = 0;
      IHTMLElement element = GetElementByValueOnce(sTagName, sElementValue);

      // Example: an element that never appears causes ten sleeps, about ten seconds, and the
      // method returns null.
      while (element == null && iRetries < 10)
      {
        System.Threading.Thread.Sleep(1000);
        element = GetElementByValueOnce(sTagName, sElementValue);
        iRetries++;
      }

      WriteCaptureLogMessage("IE Driver method GetElementByValue() complete", 0);

      return element;
    }

    /// <summary>
    /// Like GetElementByValueOnce, but it casts every element of the tag to HTMLInputElement. The
    /// tag must therefore be one whose elements support that cast, such as INPUT. A match is exact
    /// equality on either value or outerText.
    /// </summary>
    private HTMLInputElement GetInputElementByValueOnce(string sTagName, string sElementValue)
    {
      WriteCaptureLogMessage("IE Driver method GetInputElementByValueOnce() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      HTMLInputElement element;
      IHTMLElementCollection Tags = doc.getElementsByTagName(sTagName);
      IEnumerator e = Tags.GetEnumerator();

      while (e.MoveNext())
      {
        element = (HTMLInputElement)e.Current;
        // Checks value first and then outerText. A button is found by its caption whether the
        // caption lives in the value attribute or in its text.
        if (element.value == sElementValue || element.outerText == sElementValue)
        {
          WriteCaptureLogMessage("IE Driver method GetInputElementByValueOnce() complete", 0);
          return element;
        }
      }

      WriteCaptureLogMessage("IE Driver method GetInputElementByValueOnce() complete", 0);

      return null;
    }

    /// <summary>
    /// Retry wrapper with the same limit as GetElementByValue: up to 11 attempts, one second apart,
    /// then null.
    /// </summary>
    protected HTMLInputElement GetInputElementByValue(string sTagName, string sElementValue)
    {
      WriteCaptureLogMessage("IE Driver method GetInputElementByValue() accessed", 0);

      int iRetries = 0;
      HTMLInputElement element = GetInputElementByValueOnce(sTagName, sElementValue);

      while (element == null && iRetries < 10)
      {
        System.Threading.Thread.Sleep(1000);
        element = GetInputElementByValueOnce(sTagName, sElementValue);
        iRetries++;
      }

      WriteCaptureLogMessage("IE Driver method GetInputElementByValue() complete", 0);

      return element;
    }

    /// <summary>
    /// If the element is still not found after the retries, click throws NullReferenceException on
    /// the null result.
    /// </summary>
    public void ClickElementByValue(string sTagName, string sElementValue)
    {
      WriteCaptureLogMessage("IE Driver method ClickElementByValue() accessed", 0);

      IHTMLElement element = GetElementByValue(sTagName, sElementValue);

      element.click();

      WriteCaptureLogMessage("IE Driver method ClickElementByValue() complete", 0);
    }
    #endregion HelperFunctions

    /// <summary>
    /// Returns the innerText of the element found by id, using GetElementById's retries. A null
    /// result after those retries makes the innerText read throw.
    /// </summary>
    public string GetElementTextById(string sElementId)
    {
      WriteCaptureLogMessage("IE Driver method ClickElementByValue() accessed", 0);

      IHTMLElement element = GetElementById(sElementId);

      string val = element.innerText;

      WriteCaptureLogMessage("IE Driver method ClickElementByValue() complete", 0);

      return val;
    }

    /// <summary>
    /// Finds the element by name or id through GetElement, then activates it, strips its attributes
    /// with clearAttributes, and clicks it, in that order. It returns true whenever no exception is
    /// thrown.
    /// </summary>
    public bool ClickButton(string sButtonName)
    {
      WriteCaptureLogMessage("IE Driver method ClickButton() accessed", 0);

      HTMLInputElement element = GetElement(sButtonName);

      WriteCaptureLogMessage("Setting active button '" + sButtonName + "'", 0);
      element.setActive();

      WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
      element.clearAttributes();

      WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
      element.click();

      WriteCaptureLogMessage("IE Driver method ClickButton() complete", 0);

      return true;
    }

    /// <summary>
    /// The first argument is passed on as a tag name, for example "INPUT", not as the button's name
    /// attribute. The button is chosen by exact value or outerText, with retries. A miss leaves
    /// element null, and setActive then throws.
    /// </summary>
    public bool ClickButtonWithValue(string sButtonName, string sButtonValue)
    {
      WriteCaptureLogMessage("IE Driver method ButtonClick() accessed", 0);

      HTMLInputElement element = GetInputElementByValue(sButtonName, sButtonValue);

      WriteCaptureLogMessage("Setting active button '" + sButtonName + "'", 0);
      element.setActive();

      WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
      element.clearAttributes();

      WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
      element.click();

      WriteCaptureLogMessage("IE Driver method ClickButtonWithValue() complete", 0);

      return true;
    }

    /// <summary>
    /// Scans every element in document order and clicks the first anchor whose whole outerHTML
    /// contains sLinkName, ignoring case. Because attributes count, "report" also matches an anchor
    /// whose href contains it even when its text reads "Download". It returns false if no anchor
    /// matches.
    /// </summary>
    public bool ClickLink(string sLinkName)
    {
      WriteCaptureLogMessage("IE Driver method ClickLink() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for link '" + sLinkName + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        // Comparing the upper-cased tag name to "A" restricts the search to anchors.
        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);

            // Fixed three-second pause on the calling thread before clicking. No messages are
            // pumped during the pause.
            System.Threading.Thread.Sleep(3000);
            element.click();

            WriteCaptureLogMessage("IE Driver method ClickLink() complete", 0);

            return true;
          }
        }
      }

      WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

      WriteCaptureLogMessage("IE Driver method ClickLink() complete", 0);

      return false;
    }

    /// <summary>
    /// Matches on the anchor's innerHTML, and the match must start at position 0. This is a
    /// case-insensitive prefix test on the link content: "Next" matches "Next page" but not " Next"
    /// or "Go Next". It clicks the first match after a three-second pause.
    /// </summary>
    public bool ClickExactLink(string sLinkName)
    {
      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for link '" + sLinkName + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.innerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sLinkName.ToUpper()) == 0)
          {
            WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);

            System.Threading.Thread.Sleep(3000);
            element.click();

            WriteCaptureLogMessage("IE Driver method ClickExactLink() complete", 0);

            return true;
          }
        }
      }

      WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

      WriteCaptureLogMessage("IE Driver method ClickExactLink() complete", 0);

      return false;
    }

    /// <summary>
    /// Like ClickLink, but the anchor's outerHTML must contain both sLinkName and sFilter, ignoring
    /// case. An empty sFilter is found at index 0 and so always passes.
    /// </summary>
    public bool ClickLinkWithFilter(string sLinkName, string sFilter)
    {
      WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filter '" + sFilter + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0 &&
              szElementContents.ToUpper().IndexOf(sFilter.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);

            System.Threading.Thread.Sleep(3000);
            element.click();

            WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() complete", 0);

            return true;
          }
        }
      }

      WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

      WriteCaptureLogMessage("IE Driver method ClickLinkWithFilter() complete", 0);

      return false;
    }

    /// <summary>
    /// The anchor must contain sLinkName and must not contain sFilter. An empty sFilter is found at
    /// index 0 in every string, so it excludes every link and the method returns false.
    /// </summary>
    public bool ClickLinkWithoutFilter(string sLinkName, string sFilter)
    {
      WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for link '" + sLinkName + "' while ignoring links with filter '" + sFilter + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0 &&
              szElementContents.ToUpper().IndexOf(sFilter.ToUpper()) < 0)
          {
            WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);

            System.Threading.Thread.Sleep(3000);
            element.click();

            WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() complete", 0);

            return true;
          }
        }
      }

      WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

      WriteCaptureLogMessage("IE Driver method ClickLinkWithoutFilter() complete", 0);

      return false;
    }

    /// <summary>
    /// After a name match, every string in alFilters must also occur in the anchor's outerHTML. An
    /// empty list leaves bGood true, so the first anchor matching the name is clicked. The list
    /// items must be strings, or the foreach cast throws InvalidCastException.
    /// </summary>
    public bool ClickLinkWithAllFilters(string sLinkName, ArrayList alFilters)
    {
      WriteCaptureLogMessage("IE Driver method ClickLinkWithAllFilters() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filters", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
          {
            bool bGood = true;

            // Checks all filters without stopping early, so each missing filter gets its own log
            // entry before this anchor is rejected.
            foreach (string s in alFilters)
            {
              if (szElementContents.ToUpper().IndexOf(s.ToUpper()) < 0)
              {
                WriteCaptureLogMessage("Filter '" + s + "' not found for link '" + sLinkName + "'", 0);
                bGood = false;
              }
            }

            if (bGood == true)
            {
              WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);

              System.Threading.Thread.Sleep(3000);
              element.click();

              WriteCaptureLogMessage("IE Driver method ClickLinkWithAllFilters() complete", 0);

              return true;
            }
          }
        }
      }

      WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

      WriteCaptureLogMessage("IE Driver method ClickLinkWithAllFilters() complete", 0);

      return false;
    }

    /// <summary>
    /// After a name match, at least one string in alFilters must occur in the anchor's outerHTML.
    /// An empty list leaves bGood false, so nothing is clicked and the method returns false.
    /// </summary>
    public bool ClickLinkWithAnyFilters(string sLinkName, ArrayList alFilters)
    {
      WriteCaptureLogMessage("IE Driver method ClickLinkWithAnyFilters() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for link '" + sLinkName + "' that contain the filters", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
          {
            bool bGood = false;

            foreach (string s in alFilters)
            {
              if (szElementContents.ToUpper().IndexOf(s.ToUpper()) >= 0)
              {
                WriteCaptureLogMessage("Filter '" + s + "' found for link '" + sLinkName + "'", 0);
                bGood = true;
              }
            }

            if (bGood == true)
            {
              WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "'", 0);

              System.Threading.Thread.Sleep(3000);
              element.click();

              WriteCaptureLogMessage("IE Driver method ClickLinkWithAnyFilters() complete", 0);

              return true;
            }
          }
        }
      }

      WriteCaptureLogMessage("Link '" + sLinkName + "' not found", 0);

      WriteCaptureLogMessage("IE Driver method ClickLinkWithAnyFilters() complete", 0);

      return false;
    }

    /// <summary>
    /// Two-stage scan over anchors. The first anchor whose innerHTML exactly equals sTargetName,
    /// case-sensitive, sets a flag that stays set. From then on, the first anchor whose outerHTML
    /// contains sButtonName at an index above 0, ignoring case, is clicked with no pause. This can
    /// be the same anchor or any later one.
    /// </summary>
    public bool ClickIconButtonLink(string sTargetName, string sButtonName)
    {
      WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      bool bFilenameFound = false;

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szFileNameElement = element.innerHTML;

          if (szFileNameElement != null &&
              szFileNameElement.Equals(sTargetName) == true)
          {
            WriteCaptureLogMessage("Target file name found '" + sTargetName + "'", 0);

            bFilenameFound = true;
          }

          string szButtonLabelElement = element.outerHTML;

          // Example: after an anchor reading "data.csv" is seen, the next anchor whose markup
          // contains "delete" is clicked, even if it sits further down the page than that row.
          if (bFilenameFound == true &&
              szButtonLabelElement != null &&
              szButtonLabelElement.ToUpper().IndexOf(sButtonName.ToUpper()) > 0)
          {
            WriteCaptureLogMessage("Clicking button icon link name '" + szButtonLabelElement + "'", 0);

            element.click();

            WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() complete", 0);

            return true;
          }
        }
      }

      WriteCaptureLogMessage("Icon Button Link not found", 0);

      WriteCaptureLogMessage("IE Driver method ClickIconButtonLink() complete", 0);

      return false;
    }

    /// <summary>
    /// Clicks every INPUT element whose outerHTML contains sCheckBoxName at an index above 0, not
    /// just the first. The comparison is case-sensitive. A click toggles a checkbox, so each
    /// matching box changes state once per call.
    /// </summary>
    public void ClickCheckbox(string sCheckBoxName)
    {
      WriteCaptureLogMessage("IE Driver method ClickCheckbox() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection	allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();
         
      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        // The tag name is compared without upper-casing, so this relies on the DOM reporting it as
        // "INPUT".
        if (element.tagName.Equals("INPUT"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.IndexOf(sCheckBoxName) > 0)
          {
            WriteCaptureLogMessage("Found check box '" + szElementContents + "', clicking it", 0);
            element.click();
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method ClickCheckbox() complete", 0);
    }

    /// <summary>
    /// Looks up the element through GetElement and returns its value. The value is read twice, once
    /// for the log entry and once for the result.
    /// </summary>
    public string GetEditBoxValue(string sEditBoxName)
    {
      WriteCaptureLogMessage("IE Driver method GetEditBoxValue() accessed", 0);

      HTMLInputElement element = GetElement(sEditBoxName);

      WriteCaptureLogMessage("Retrieved value '" + element.value + "' from edit box '" + sEditBoxName + "'", 0);
      WriteCaptureLogMessage("IE Driver method GetEditBoxValue() complete", 0);

      return (element.value);
    }

    /// <summary>
    /// Gives the field focus, then assigns the value through the DOM. Assigning value this way does
    /// not raise the page's change or key events, so page scripts that listen for typing do not
    /// run.
    /// </summary>
    public void SetEditBoxValue(string sEditBoxName, string sValue)
    {
      WriteCaptureLogMessage("IE Driver method EditboxSet() accessed", 0);

      HTMLInputElement element = GetElement(sEditBoxName);

      WriteCaptureLogMessage("Setting focus on edit box '" + sEditBoxName + "'", 0);
      element.focus();

      WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
      element.value = sValue;

      WriteCaptureLogMessage("IE Driver method EditboxSet() complete", 0);
    }

    /// <summary>
    /// Clicks the named input without changing its value, for fields that react to a click, such as
    /// ones that open a picker or clear a placeholder.
    /// </summary>
    public void ClickEditBox(string sEditBoxName)
    {
      WriteCaptureLogMessage("IE Driver method ClickEditBox() accessed", 0);

      HTMLInputElement element = GetElement(sEditBoxName);

      WriteCaptureLogMessage("Clicking edit box '" + sEditBoxName + "'", 0);
      element.click();

      WriteCaptureLogMessage("IE Driver method ClickEditBox() complete", 0);
    }

    /// <summary>
    /// Same as SetEditBoxValue, except that it clicks the field instead of only focusing it before
    /// assigning the value.
    /// </summary>
    public void ClickAndSetEditBox(string sEditBoxName, string sValue)
    {
      WriteCaptureLogMessage("IE Driver method EditboxClickAndSet() accessed", 0);

      HTMLInputElement element = GetElement(sEditBoxName);

      WriteCaptureLogMessage("Clicking edit box '" + sEditBoxName + "'", 0);
      element.click();

      WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
      element.value = sValue;

      WriteCaptureLogMessage("IE Driver method EditboxClickAndSet() complete", 0);
    }

    /// <summary>
    /// Checks only the drop-down's currently selected option and never sets selectedIndex. Each
    /// pass reads the document again and looks at the OPTION marked selected whose parent markup
    /// names the box. If its text contains sSelectValue it returns true. An empty option returns
    /// false. Otherwise it removes that option and scans again. bLoop is never cleared, so the
    /// method ends only through its return statements.
    /// </summary>
    public bool  SetDropBoxValue(string sDropBoxName, string sSelectValue)
    {
      WriteCaptureLogMessage("IE Driver method SetDropBoxValue() accessed", 0);

      bool bLoop = true;
      bool bFoundDropBox = false;

      while (bLoop == true)
      {
        HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

        IHTMLElement element;
        IHTMLElementCollection allElements = doc.all;

        bFoundDropBox = false;

        IEnumerator e = allElements.GetEnumerator();

        while (e.MoveNext())
        {
          element =(IHTMLElement)e.Current;

          // The option must carry " SELECTED", with a leading space, after its tag name in its own
          // markup. The parent select's outerHTML must contain the box name anywhere, including at
          // position 0. Both tests ignore case because both sides are upper-cased.
          if (element.tagName.ToUpper().Equals("OPTION") &&
            element.outerHTML.ToUpper().IndexOf(" SELECTED") > 0 &&
            element.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) >= 0)
          {
            bFoundDropBox = true;

            // Trimmed, case-insensitive containment. For example, a selected option "United
            // States" with sSelectValue " united " matches.
            if (element.innerText.Trim().ToUpper().IndexOf(sSelectValue.Trim().ToUpper()) >= 0)
            {
              WriteCaptureLogMessage("Found option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
              WriteCaptureLogMessage("IE Driver method SelectDropBoxValue() complete", 0);
              return true;
            }

            // An option with empty text ends the search as a failure. The found flag is reset so
            // the check below reports that the option could not be found.
            if(element.innerText.Trim().Length == 0)
            {
              bFoundDropBox = false;
              break;
            }

            // Assigning an empty outerText replaces the option element with empty text. It
            // disappears from the list before the next pass.
            element.outerText = "";
          }
        }

        // A pass that found no selected option for this box, or stopped on an empty one, ends the
        // method with false.
        if (bFoundDropBox == false)
        {
          WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
          WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);
          return false;
        }
      }

      WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

      return false;
    }

    /// <summary>
    /// Single pass without reloading the document. It finds the selected OPTION of the box, where
    /// "SELECTED" needs no leading space but the box name must sit above index 0 in the parent's
    /// markup. It then keeps the same enumerator running over the elements that follow in document
    /// order. The first later OPTION whose text contains the value has its text copied onto the
    /// selected option.
    /// </summary>
    public bool  SetDropBoxValueAlternate(string sDropBoxName, string sSelectValue)
    {
      WriteCaptureLogMessage("IE Driver method SetDropBoxValueAlternate() accessed", 0);

      HTMLDocument doc = webMain.Document.DomDocument as HTMLDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = e.Current as IHTMLElement;

        if (element.tagName.ToUpper().Equals("OPTION") &&
          element.outerHTML.ToUpper().IndexOf("SELECTED") > 0 &&
          element.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0)
        {
          // Continues from the element after the selected option. Later OPTION elements anywhere
          // further in the document are examined, not only those inside this select.
          while (e.MoveNext())
          {
            IHTMLElement option = e.Current as IHTMLElement;

            if (option.tagName.ToUpper().Equals("OPTION") &&
                (option.innerText != null &&
                option.outerText != null))
            {
              // Either innerText or outerText may match, with trimming and case ignored on both
              // sides.
              if (option.innerText.Trim().ToUpper().IndexOf(sSelectValue.Trim().ToUpper()) >= 0 ||
                 option.outerText.Trim().ToUpper().IndexOf(sSelectValue.Trim().ToUpper()) >= 0)
              {
                WriteCaptureLogMessage("Found option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                WriteCaptureLogMessage("IE Driver method SelectDropBoxValueAlternate() complete", 0);
                // The choice is applied by rewriting the selected option's text rather than
                // changing selectedIndex. The log entries above are written before this rewrite
                // happens.
                element.innerText = option.innerText;
                element.outerText = option.outerText;
                return true;
              }

              // An option whose texts are both blank stops the search, and the method returns
              // false.
              if (option.innerText.Trim().Length == 0 &&
                  option.outerText.Trim().Length == 0)
              {
                WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
                WriteCaptureLogMessage("IE Driver method SetDropBoxValueAlternate() complete", 0);
                return false;
              }

              // Non-matching options are blanked out of the DOM as the scan passes them.
              option.innerText = "";
              option.outerText = "";
            }
            else if (option.tagName.ToUpper().Equals("OPTION") &&
                    (option.innerText == null &&
                     option.outerText == null))
            {
              WriteCaptureLogMessage("There are no options to choose from for drop box '" + sDropBoxName + "', using default", 0);
              WriteCaptureLogMessage("IE Driver method SetDropBoxValueAlternate() complete", 0);
              return true;
            }

          }
        }
      }

      WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);

      WriteCaptureLogMessage("IE Driver method SetDropBoxValueAlternate() complete", 0);

      return false;
    }

    /// <summary>
    /// Same loop as SetDropBoxValue, with three differences: the option text must start with
    /// sSelectValue (after trimming, ignoring case), the parent must name the box above index 0,
    /// and the result is the option's innerHTML. It returns an empty string on failure. For
    /// example, "Jan" matches "January" but not "Mid January".
    /// </summary>
    public string SetDropBoxReturnValue(string sDropBoxName, string sSelectValue)
    {
      WriteCaptureLogMessage("IE Driver method SetDropBoxValue() accessed", 0);

      bool bLoop = true;
      bool bFoundDropBox = false;

      while (bLoop == true)
      {
        HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

        IHTMLElement element;
        IHTMLElementCollection allElements = doc.all;

        bFoundDropBox = false;

        IEnumerator e = allElements.GetEnumerator();

        while (e.MoveNext())
        {
          element = (IHTMLElement)e.Current;

          if (element.tagName.ToUpper().Equals("OPTION") &&
            element.outerHTML.ToUpper().IndexOf(" SELECTED") > 0 &&
            element.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0)
          {
            bFoundDropBox = true;

            if (element.innerText.Trim().ToUpper().StartsWith(sSelectValue.Trim().ToUpper()))
            {
              WriteCaptureLogMessage("Found option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
              WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);
              // The result is innerHTML, so it can carry markup or entity text that innerText
              // would have converted.
              return (element.innerHTML);
            }

            // Reaching an empty option ends the method, which returns an empty string.
            if (element.innerText.Trim().Length == 0)
            {
              bFoundDropBox = false;
              break;
            }

            element.outerText = "";
          }
        }

        if (bFoundDropBox == false)
        {
          WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "'", 0);
          WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);
          return "";
        }
      }

      WriteCaptureLogMessage("IE Driver method SetDropBoxValue() complete", 0);

      return "";
    }

    /// <summary>
    /// The selected option's text must start with sSelectedValue and contain sFilter above index 0.
    /// For example, value "Acct" with filter "USD" matches "Acct 100 USD" but not "USD Acct". After
    /// each pass it rescans the refreshed document. It stops with an empty string when the box is
    /// no longer found or the selected option is empty.
    /// </summary>
    public string SetDropBoxWithFilter(string sDropBoxName, string sSelectedValue, string sFilter)
    {
      WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() accessed", 0);

      bool bLoop = true;
      bool bFoundDropBox = false;

      while (bLoop == true)
      {
        HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

        IHTMLElement element;
        IHTMLElementCollection allElements = doc.all;

        bFoundDropBox = false;

        IEnumerator e = allElements.GetEnumerator();

        while (e.MoveNext())
        {
          element = (IHTMLElement)e.Current;

          if (element.tagName.ToUpper().Equals("OPTION") &&
            element.outerHTML.ToUpper().IndexOf(" SELECTED") > 0 &&
            element.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0)
          {
            bFoundDropBox = true;

            WriteCaptureLogMessage("Found drop box '" + sDropBoxName + "'", 0);

            if (element.innerText.Trim().ToUpper().StartsWith(sSelectedValue.Trim().ToUpper()) &&
                element.innerText.Trim().ToUpper().IndexOf(sFilter.Trim().ToUpper()) > 0)
            {
              WriteCaptureLogMessage("Found option '" + sSelectedValue + "' with filter '" + sFilter + "'", 0);
              WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() complete", 0);
              return (element.innerHTML);
            }

            if (element.innerText.Trim().Length == 0)
            {
              bFoundDropBox = false;
              break;
            }

            element.outerText = "";
          }
        }

        // Found but not matched: the rejected option has just been blanked, so the next pass sees
        // whichever option is marked selected after that.
        if (bFoundDropBox == true)
        {
          WriteCaptureLogMessage("Could not find options '" + sSelectedValue + "', '" + sFilter + "'", 0);
        }
        else
        {
          WriteCaptureLogMessage("Could not find drop box '" + sDropBoxName + "'", 0);
          // Leaving the loop here is the only way out of the retry cycle apart from returning a
          // match.
          break;
        }
      }

      WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilter() complete", 0);

      return "";
    }

    /// <summary>
    /// Like SetDropBoxWithFilter, but two filters must each occur above index 0 in the selected
    /// option's text, after the required prefix match. It returns the option's innerHTML on a match
    /// and an empty string otherwise.
    /// </summary>
    public string SetDropBoxWithFilters(string sDropBoxName, string sSelectedValue, string sFilter1, string sFilter2)
    {
      WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() accessed", 0);

      bool bLoop = true;
      bool bFoundDropBox = false;

      while (bLoop == true)
      {
        HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

        IHTMLElement element;
        IHTMLElementCollection allElements = doc.all;

        bFoundDropBox = false;

        IEnumerator e = allElements.GetEnumerator();

        while (e.MoveNext())
        {
          element =(IHTMLElement)e.Current;

          if (element.tagName.ToUpper().Equals("OPTION") &&
            element.outerHTML.ToUpper().IndexOf(" SELECTED") > 0 &&
            element.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0)
          {
            bFoundDropBox = true;

            WriteCaptureLogMessage("Found drop box '" + sDropBoxName + "'", 0);

            if (element.innerText.Trim().ToUpper().StartsWith(sSelectedValue.Trim().ToUpper()) &&
                element.innerText.Trim().ToUpper().IndexOf(sFilter1.Trim().ToUpper()) > 0 &&
                element.innerText.Trim().ToUpper().IndexOf(sFilter2.Trim().ToUpper()) > 0)
            {
              WriteCaptureLogMessage("Found option '" + sSelectedValue + "' with filters '" + sFilter1 + "' and '" + sFilter2 + "'", 0);
              WriteCaptureLogMessage("IE Driver method SetDropBoxWithFilters() complete", 0);
              return (element.innerHTML);
            }

            if (element.innerText.Trim().Length == 0)
            {
              bFoundDropBox = false;
              break;
            }

            element.outerText = "";
          }
        }

        // Ends the rescans once a pass finds no selected option for this box, or the selected one
        // was empty.
        if (!bFoundDropBox) break;
      }

      // Both branches log the same text, so the log does not show which of the two failures
      // occurred.
      if (bFoundDropBox == true)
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

    /// <summary>
    /// Resolves the name or id to a select element, takes its owning document as IHTMLDocument4,
    /// creates a blank event object, and fires the named event on that document, not on the select
    /// itself. The event name uses the script handler form, for example "onchange". A name that
    /// does not resolve to a select makes the `as` cast return null, and the next statement throws.
    /// </summary>
    public void FireEventForDropBox(string sDropBoxName, string sEventName)
    {
      HTMLSelectElement objSelectElement = (webMain.Document.DomDocument as HTMLDocument).all.item(sDropBoxName, 0) as HTMLSelectElement;

      // The following line gets the document that holds the drop box.
      IHTMLDocument4 doc = objSelectElement.document as IHTMLDocument4;
      
      // createEventObject takes an optional template event by ref. Passing null builds a fresh
      // event with default properties.
      object oNull = null;
      object oEvent = doc.CreateEventObject(ref oNull);

      // The following line fires the event from the document.
      doc.FireEvent(sEventName, ref oEvent);
    }

    /// <summary>
    /// Submits the first form whose name or id matches. The form's submit method posts it without
    /// raising its onsubmit handler. It returns true whenever no exception occurs. A non-form match
    /// throws InvalidCastException.
    /// </summary>
    public bool SubmitFormByName(string sFormName)
    {
      WriteCaptureLogMessage("IE Driver method SubmitFormByName() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLFormElement form = (IHTMLFormElement)doc.all.item(sFormName, 0);

      WriteCaptureLogMessage("Submitting form '" + sFormName + "'", 0);
      form.submit();

      WriteCaptureLogMessage("IE Driver method SubmitFormByName() complete", 0);

      return true;
    }

    /// <summary>
    /// Submits the first form element, in document order, whose inner markup contains sLegend,
    /// ignoring case. For example, a form containing a legend reading "Billing details" is
    /// submitted for "billing". It returns whether such a form was found.
    /// </summary>
    public bool SubmitFormByLegend(string sLegend)
    {
      WriteCaptureLogMessage("IE Driver method SubmitFormByLegend() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElementCollection allElements = doc.all;

      bool bFoundLegend = false;

      foreach (IHTMLElement element in allElements)
      {
        // The type test comes first, so innerHTML is read only on form elements.
        if (element is HTMLFormElementClass &&
            element != null &&
            element.innerHTML.ToUpper().IndexOf(sLegend.ToUpper()) >= 0)
        {
          WriteCaptureLogMessage("Submitting form element with the legend '" + sLegend + "'", 0);

          ((IHTMLFormElement)element).submit();
          bFoundLegend = true;
          break;
        }
      }

      WriteCaptureLogMessage("IE Driver method SubmitFormByLegend() complete", 0);

      return bFoundLegend;
    }

    /// <summary>
    /// Two-phase scan. The first P element whose outerHTML contains sFilter above index 0, ignoring
    /// case, sets a flag. The first B element visited from then on supplies its innerHTML. That B
    /// may be inside the paragraph or anywhere after it. It returns an empty string if either step
    /// finds nothing.
    /// </summary>
    public string GetBoldTextContentsInParagraph(string sFilter)
    {
      WriteCaptureLogMessage("IE Driver method GetBoldTextContentsInParagraph() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      bool bFoundFilter = false;
      string szBoldTextContents = "";

      WriteCaptureLogMessage("Searching for filter '" + sFilter + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("P") &&
            bFoundFilter == false)
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sFilter.ToUpper()) > 0)
          {
            bFoundFilter = true;
          }
        }

        // The single & evaluates both operands. For two bools it gives the same result as &&.
        if (element.tagName.ToUpper().Equals("B") &
            bFoundFilter == true)
        {
          szBoldTextContents = element.innerHTML;
          break;
        }
      }

      WriteCaptureLogMessage("IE Driver method GetBoldTextContentsInParagraph() complete", 0);

      return szBoldTextContents;
    }

    /// <summary>
    /// Tests every element's innerText for the message, ignoring case, and returns on the first
    /// hit. Ancestors such as the body contain all the text of their descendants, so text anywhere
    /// on the page is usually matched at an early, outer element.
    /// </summary>
    public bool CheckPageForMessage(string sMessage)
    {
      WriteCaptureLogMessage("IE Driver method CheckPageForMessage() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for message string '" + sMessage + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.innerText != null)
        {
          if (element.innerText.ToUpper().IndexOf(sMessage.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Found message string '" + sMessage + "'", 0);
            WriteCaptureLogMessage("IE Driver method CheckPageForMessage() complete", 0);
            return true;
          }
        }
      }

      WriteCaptureLogMessage("Message string '" + sMessage + "' was not found", 0);
      WriteCaptureLogMessage("IE Driver method CheckPageForMessage() complete", 0);

      return false;
    }

    /// <summary>
    /// Same algorithm as CheckPageForMessage. It differs only in the wording of the log entries, so
    /// callers use it to look for known error texts.
    /// </summary>
    public bool CheckPageForError(string sErrorMessage)
    {
      WriteCaptureLogMessage("IE Driver method CheckPageForError() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for error string '" + sErrorMessage + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.innerText != null)
        {
          if (element.innerText.ToUpper().IndexOf(sErrorMessage.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Found error string '" + sErrorMessage + "'", 0);
            WriteCaptureLogMessage("IE Driver method CheckPageForError() complete", 0);
            return true;
          }
        }
      }

      WriteCaptureLogMessage("Error string '" + sErrorMessage + "' was not found", 0);

      WriteCaptureLogMessage("IE Driver method CheckPageForError() complete", 0);

      return false;
    }

    /// <summary>
    /// Writes the body's rendered text to the file, creating it or overwriting it. The using block
    /// closes the file even if writing throws.
    /// </summary>
    public void CreateTextFileFromDocument(string sFilePathName)
    {
      WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocument() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      using (StreamWriter wrtMyTextFile = new StreamWriter(sFilePathName))
      {
        // Only the body's text is written. Title and head content are not included.
        wrtMyTextFile.Write(doc.body.innerText);
      }

      WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocument() complete", 0);
   }

    /// <summary>
    /// Same as CreateTextFileFromDocument, but it writes the body's markup, so the result is an
    /// HTML fragment without the head.
    /// </summary>
    public void CreateHtmlFileFromDocument(string sFilePathName)
    {
      WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      using (StreamWriter wrtMyTextFile = new StreamWriter(sFilePathName))
      {
        wrtMyTextFile.Write(doc.body.innerHTML);
      }

      WriteCaptureLogMessage("IE Driver method CreateHtmlFileFromDocument() complete", 0);
    }

    /// <summary>
    /// Appends to the caller's list without clearing it. Each anchor whose outerHTML contains a
    /// type string above index 0 is added. An anchor matching two entries is added twice: with
    /// types ".pdf" and ".zip", an anchor whose href ends in ".pdf.zip" appears twice.
    /// </summary>
    public void GetFileNames(ArrayList alFileNames, ArrayList alFileTypes)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNames() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            // The type list is walked in full for each anchor; there is no break after the first
            // hit.
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.outerHTML + "'", 0);

                alFileNames.Add(element.outerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNames() complete", 0);
    }

    /// <summary>
    /// Same filter as GetFileNames, but it collects each matching anchor's innerHTML, its link
    /// content, instead of the full tag.
    /// </summary>
    public void GetExactFileNames(ArrayList alFileNames, ArrayList alFileTypes)
    {
      WriteCaptureLogMessage("IE Driver method GetExactFileNames() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetExactFileNames() complete", 0);
    }

    /// <summary>
    /// Fills two parallel lists. Index i of alFileNames and index i of alFileLinks always come from
    /// the same anchor, because both Add calls happen together.
    /// </summary>
    public void GetFileNamesAndLinks(ArrayList alFileNames, ArrayList alFileLinks, ArrayList alFileTypes)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
                alFileLinks.Add(element.outerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() complete", 0);
    }

    /// <summary>
    /// Stores anchor text mapped to the full anchor markup. Anchors with the same innerText
    /// overwrite each other, so the last one in document order wins. A null innerText would make
    /// the Hashtable indexer throw ArgumentNullException.
    /// </summary>
    public void GetFileNamesAndLinks(ArrayList alFileTypes, Hashtable htFileList)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);
                htFileList[element.innerText] = element.outerHTML;
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinks() complete", 0);
    }

    /// <summary>
    /// An anchor qualifies when its outerHTML contains a type string and sFilter, both above index
    /// 0. Its innerHTML must also contain one of the alFileDates strings above index 0. Entries are
    /// keyed by innerHTML.
    /// </summary>
    public void GetFileNamesAndLinksWithFilter(ArrayList alFileTypes, ArrayList alFileDates, string sFilter, Hashtable htFileList)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0 &&
                  szElementContents.ToUpper().IndexOf(sFilter.ToUpper()) > 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                string szFileName = element.innerHTML;
                string szLinkSetup = element.outerHTML;

                if (szFileName != null)
                {
                  foreach (string f in alFileDates)
                  {
                    // Above index 0 means a match at the very start is ignored. Name
                    // "report_0412.csv" with "0412" at index 7 is added, while "0412_report.csv"
                    // is not.
                    if (f != null &&
                        szFileName.ToUpper().IndexOf(f.ToUpper()) > 0)
                    {
                      WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                      // fill up hash table
                      htFileList[szFileName] = szLinkSetup;
                    }
                  }
                }
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() complete", 0);
    }

    /// <summary>
    /// List form of the filtered search. A link enters both lists only when its markup contains a
    /// type string and sFilter, both above index 0.
    /// </summary>
    public void GetFileNamesAndLinksWithFilter(ArrayList alFileNames, ArrayList alFileLinks, ArrayList alFileTypes, string sFilter)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0 &&
                  szElementContents.ToUpper().IndexOf(sFilter.ToUpper()) > 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
                alFileLinks.Add(element.outerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithFilter() complete", 0);
    }

    /// <summary>
    /// Keeps anchors that contain a type string and do not contain sFilter. An empty sFilter is
    /// found at index 0 everywhere and so excludes every link.
    /// </summary>
    public void GetFileNamesAndLinksWithoutFilter(ArrayList alFileNames, ArrayList alFileLinks, ArrayList alFileTypes, string sFilter)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0 &&
                  szElementContents.ToUpper().IndexOf(sFilter.ToUpper()) < 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
                alFileLinks.Add(element.outerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() complete", 0);
    }

    /// <summary>
    /// Keeps anchors that contain a type string and none of the three filters, keyed by innerHTML
    /// with the full markup as the value. If any one filter is empty, no link qualifies.
    /// </summary>
    public void GetFileNamesAndLinksWithoutFilters(ArrayList alFileTypes, string sFilter1, string sFilter2, string sFilter3, Hashtable htFileList)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0 &&
                  szElementContents.ToUpper().IndexOf(sFilter1.ToUpper()) < 0 &&
                  szElementContents.ToUpper().IndexOf(sFilter2.ToUpper()) < 0 &&
                  szElementContents.ToUpper().IndexOf(sFilter3.ToUpper()) < 0)
              {
                string szFileName = element.innerHTML;
                string szFilePath = element.outerHTML;

                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                // A later anchor with the same innerHTML replaces the earlier entry.
                htFileList[szFileName] = szFilePath;
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesAndLinksWithoutFilter() complete", 0);
    }

    /// <summary>
    /// Collects full anchor markup for links that contain a type string above index 0 and do not
    /// contain sExcludeFilter. An anchor is added once for each type string it matches.
    /// </summary>
    public void GetFilteredFileLinksByAnchor(ArrayList alFileLinks, ArrayList alFileTypes, string sExcludeFilter)
    {
      WriteCaptureLogMessage("IE Driver method GetFilteredFileLinksByAnchor() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0 &&
                  szElementContents.ToUpper().IndexOf(sExcludeFilter.ToUpper()) < 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.outerHTML + "'", 0);

                alFileLinks.Add(element.outerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFilteredFileLinksByAnchor() complete", 0);
    }

    /// <summary>
    /// Same rule as GetFilteredFileLinksByAnchor, but it collects the anchor content (innerHTML)
    /// instead of the full tag.
    /// </summary>
    public void GetFilteredFileNamesByAnchor(ArrayList alFileNames, ArrayList alFileTypes, string sExcludeFilter)
    {
      WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByAnchor() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0 &&
                  szElementContents.ToUpper().IndexOf(sExcludeFilter.ToUpper()) < 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByAnchor() complete", 0);
    }

    /// <summary>
    /// Same filtering as the anchor version, applied to B elements. It collects the bold element's
    /// inner markup for names shown in bold rather than as links.
    /// </summary>
    public void GetFilteredFileNamesByBoldText(ArrayList alFileNames, ArrayList alFileTypes, string sExcludeFilter)
    {
      WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByBoldText() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("B"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0 &&
                  szElementContents.ToUpper().IndexOf(sExcludeFilter.ToUpper()) < 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFilteredFileNamesByBoldText() complete", 0);
    }

    /// <summary>
    /// Tests the anchor's innerHTML from position 0 upward. A name is added once for each matching
    /// pair of type and range string, so an anchor that matches two types and two ranges is added
    /// four times.
    /// </summary>
    public void GetFileNamesByAnchorAndRange(ArrayList alFileNames, ArrayList alFileTypes, ArrayList alRange)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesByAnchorAndRange() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.innerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) >= 0)
              {
                foreach (string r in alRange)
                {
                  if (r != null &&
                      szElementContents.ToUpper().IndexOf(r.ToUpper()) >= 0)
                  {
                    WriteCaptureLogMessage("Found file name '" + szElementContents + "'", 0);

                    alFileNames.Add(szElementContents);
                  }
                }
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesByAnchorAndRange() complete", 0);
    }

    /// <summary>
    /// Pairs an anchor with the table cells that follow it. Each anchor resets the flag and
    /// remembers its innerText. If it contains a type string, any later TD before the next anchor
    /// whose innerHTML contains a range string adds that remembered text. The cell that encloses
    /// the anchor comes before it in document order, so only cells after the link are tested.
    /// </summary>
    public void GetFileNamesByTableAndRange(ArrayList alFileNames, ArrayList alFileTypes, ArrayList alRange)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRange() accessed", 0);

      HTMLDocument doc = (HTMLDocument)webMain.Document.DomDocument;

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      string szElementInnerHtml = "";
      string szElementInnerText = "";
      bool bFoundFileType = false;

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          // Reset on every anchor, so a cell is only ever paired with the most recent anchor
          // before it.
          bFoundFileType = false;

          szElementInnerHtml = element.innerHTML;
          szElementInnerText = element.innerText;

          if (szElementInnerHtml != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementInnerHtml.ToUpper().IndexOf(s.ToUpper()) >= 0)
              {
                bFoundFileType = true;
              }
            }
          }
        }

        if (element.tagName.ToUpper().Equals("TD") &
            bFoundFileType == true)
        {
          szElementInnerHtml = element.innerHTML;

          if (szElementInnerHtml != null)
          {
            foreach (string r in alRange)
            {
              if (r != null &&
                  szElementInnerHtml.ToUpper().IndexOf(r.ToUpper()) >= 0)
              {
                WriteCaptureLogMessage("Found file name '" + szElementInnerText + "'", 0);

                alFileNames.Add(szElementInnerText);
                
                szElementInnerHtml = "";
                szElementInnerText = "";
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRange() complete", 0);
    }

    /// <summary>
    /// Runs a document command such as "SelectAll" or "Copy" with no user interface and no value
    /// argument. The command's success result is discarded.
    /// </summary>
    public void ExecuteCommand(string sCommandToExecute)
    {
      HTMLDocument doc = (webMain.Document.DomDocument as HTMLDocument);

      doc.execCommand(sCommandToExecute, false, null);
    }

    /// <summary>
    /// Calls a global script function by name through late binding on the document's Script object,
    /// with no arguments. The argument is a function name, not script text: "init" runs init().
    /// </summary>
    public void ExecuteJavaScript3(string ScriptToExecute)
    {
      HTMLDocument doc = webMain.Document.DomDocument as HTMLDocument;

      object javaScriptObject = doc.Script;

      javaScriptObject.GetType().InvokeMember(ScriptToExecute, System.Reflection.BindingFlags.InvokeMethod, null, javaScriptObject, null);
    }

    // get methods that work on frames

    private IHTMLDocument2 GetDocument2FromFrame(string sFrameName)
    {
      // Wraps the single frame name in a one-item list, so single-frame and nested lookups share
      // the same walk.
      ArrayList alFrameList = new ArrayList();
      alFrameList.Add(sFrameName);

      return GetDocument2FromFrameList(alFrameList);
    }

    /// <summary>
    /// Starts at the top document and, for each entry in order, descends into the named frame's
    /// document. The list runs from outermost to innermost: ["main","content"] resolves to the
    /// content frame inside the main frame. An empty list returns the top document.
    /// </summary>
    private IHTMLDocument2 GetDocument2FromFrameList(ArrayList alFrameList)
    {
      IHTMLDocument2 doc = (IHTMLDocument2)webMain.Document.DomDocument;

      foreach (object oFrameName in alFrameList)
      {
        // Copied to a local variable because frames.item takes its argument by ref, and a foreach
        // iteration variable cannot be passed by ref.
        object oFrame = oFrameName;
        // Each frame item is a window, so its document becomes the starting point for the next
        // name in the list.
        doc = ((IHTMLWindow2)doc.frames.item(ref oFrame)).document;
      }

      return doc;
    }

    private HTMLInputElement GetElementInFrame(string sFrameName, string sElementName)
    {
      WriteCaptureLogMessage("IE Driver method GetElementInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      WriteCaptureLogMessage("IE Driver method GetElementInFrame() complete", 0);

      // Returns the first element in the frame's document whose name or id matches, cast to an
      // input. Any other element type throws InvalidCastException.
      return ((HTMLInputElement)doc.all.item(sElementName, 0));
    }

    private HTMLInputElement GetElementInFrameList(ArrayList alFrameList, string sElementName)
    {
      WriteCaptureLogMessage("IE Driver method GetElementInFrameList() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrameList(alFrameList);

      WriteCaptureLogMessage("IE Driver method GetElementInFrameList() complete", 0);

      // Same lookup as GetElementInFrame, but inside the document reached through the whole frame
      // list.
      return ((HTMLInputElement)doc.all.item(sElementName, 0));
    }

    private HTMLInputElement GetElementByIndexInFrame(string sFrameName, string sElementName, int iElementIndex)
    {
      WriteCaptureLogMessage("IE Driver method GetElementInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      WriteCaptureLogMessage("IE Driver method GetElementInFrame() complete", 0);

      // The second argument picks the n-th element that shares the name.
      // ClickButtonWithValueInFrame and ClickButtonWithValueAndTextInFrame walk indexes 0, 1, 2
      // and onward until this returns null.
      return ((HTMLInputElement)doc.all.item(sElementName, iElementIndex.ToString()));
    }

    // execute methods that work on frames

    public bool ClickButtonInFrame(string sFrameName, string sButtonName)
    {
      // Resolves the frame, then activates, strips attributes from, and clicks the named input. It
      // uses the same sequence as ClickButton and returns true whenever no exception is thrown.
      WriteCaptureLogMessage("IE Driver method ClickButtonInFrame() accessed", 0);

      HTMLInputElement element = GetElementInFrame(sFrameName, sButtonName);

      WriteCaptureLogMessage("Setting active button '" + sButtonName + "'", 0);
      element.setActive();

      WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
      element.clearAttributes();

      WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
      element.click();

      WriteCaptureLogMessage("IE Driver method ClickButtonInFrame() complete", 0);

      return true;
    }

    /// <summary>
    /// Walks elements sharing sButtonName by index and clicks the first whose value equals
    /// sButtonValue exactly, case-sensitive. Example: three buttons named "act" with values Edit,
    /// Delete and View. For "Delete", index 0 is skipped, index 1 is clicked, and the method
    /// returns true.
    /// </summary>
    public bool ClickButtonWithValueInFrame(string sFrameName, string sButtonName, string sButtonValue)
    {
      WriteCaptureLogMessage("IE Driver method ClickButtonWithValueInFrame() accessed", 0);

      int iElementIndex = 0;
      bool bFoundAndClicked = false;

      HTMLInputElement element = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);

      while (element != null &&
             bFoundAndClicked == false)
      {
        if (element.value.Equals(sButtonValue))
        {
          WriteCaptureLogMessage("Setting active button '" + sButtonName + "' with value '" + sButtonValue + "'", 0);
          element.setActive();

          WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "' with value '" + sButtonValue + "'", 0);
          element.clearAttributes();

          WriteCaptureLogMessage("Clicking on button '" + sButtonName + "' with value '" + sButtonValue + "'", 0);
          element.click();

          bFoundAndClicked = true;
        }

        // The index still advances after a click, so one extra lookup runs before the loop
        // condition ends the walk. The frame document is resolved again on every lookup.
        iElementIndex++;
        element = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);

      }

      WriteCaptureLogMessage("IE Driver method ClickButtonWithValueInFrame() complete", 0);

      return bFoundAndClicked;
    }

    /// <summary>
    /// Same index walk as ClickButtonWithValueInFrame. The button must also contain sButtonText
    /// somewhere in its outerHTML, ignoring case, which separates buttons that share both name and
    /// value.
    /// </summary>
    public bool ClickButtonWithValueAndTextInFrame(string sFrameName, string sButtonName, string sButtonValue, string sButtonText)
    {
      WriteCaptureLogMessage("IE Driver method ClickButtonWithValueAndTextInFrame() accessed", 0);

      int iElementIndex = 0;
      bool bFoundAndClicked = false;

      HTMLInputElement element = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);

      while (element != null &&
             bFoundAndClicked == false)
      {
        if (element.value.Equals(sButtonValue) &&
            element.outerHTML.ToUpper().IndexOf(sButtonText.ToUpper()) >= 0)
        {
          WriteCaptureLogMessage("Setting active button '" + sButtonName + "' with value '" + sButtonValue + "' and text '" + sButtonText + "'", 0);
          element.setActive();

          WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "' with value '" + sButtonValue + "' and text '" + sButtonText + "'", 0);
          element.clearAttributes();

          WriteCaptureLogMessage("Clicking on button '" + sButtonName + "' with value '" + sButtonValue + "' and text '" + sButtonText + "'", 0);
          element.click();

          bFoundAndClicked = true;
        }

        iElementIndex++;
        element = GetElementByIndexInFrame(sFrameName, sButtonName, iElementIndex);

      }

      WriteCaptureLogMessage("IE Driver method ClickButtonWithValueAndTextInFrame() complete", 0);

      return bFoundAndClicked;
    }

    /// <summary>
    /// Same activate, clear and click sequence, applied to the first matching input in the document
    /// reached through the frame list.
    /// </summary>
    public bool ClickButtonInFrameList(ArrayList alFrameList, string sButtonName)
    {
      WriteCaptureLogMessage("IE Driver method ClickButtonInFrameList() accessed", 0);

      HTMLInputElement element = GetElementInFrameList(alFrameList, sButtonName);

      WriteCaptureLogMessage("Setting active button '" + sButtonName + "'", 0);
      element.setActive();

      WriteCaptureLogMessage("Clearing attributes for button '" + sButtonName + "'", 0);
      element.clearAttributes();

      WriteCaptureLogMessage("Clicking on button '" + sButtonName + "'", 0);
      element.click();

      WriteCaptureLogMessage("IE Driver method ClickButtonInFrameList() complete", 0);

      return true;
    }

    /// <summary>
    /// Unlike ClickLink, it does not stop at the first hit. Every anchor in the frame whose
    /// outerHTML contains sLinkName is clicked, each after a three-second pause. It returns true if
    /// at least one was clicked.
    /// </summary>
    public bool ClickLinkInFrame(string sFrameName, string sLinkName)
    {
      WriteCaptureLogMessage("IE Driver method ClickLinkInFrame() accessed", 0);

      bool bFoundAndClicked = false;

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for link '" + sLinkName + "' in frame '" + sFrameName + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sLinkName.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Link found, clicking link '" + sLinkName + "' in frame '" + sFrameName + "'", 0);

            System.Threading.Thread.Sleep(3000);
            element.click();

            bFoundAndClicked = true;
          }
        }
      }

      if (bFoundAndClicked == false)
      {
        WriteCaptureLogMessage("Link '" + sLinkName + "' not found in frame '" + sFrameName + "'", 0);
      }

      WriteCaptureLogMessage("IE Driver method ClickLinkInFrame() complete", 0);

      return bFoundAndClicked;
    }

    /// <summary>
    /// Clicks every IMG in the frame whose outerHTML contains sImageId, ignoring case. Each click
    /// is preceded by a three-second pause, and the method reports whether any image was clicked.
    /// </summary>
    public bool ClickImageInFrame(string sFrameName, string sImageId)
    {
      WriteCaptureLogMessage("IE Driver method ClickImageInFrame() accessed", 0);

      bool bFoundAndClicked = false;

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for image '" + sImageId + "' in frame '" + sFrameName + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("IMG"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sImageId.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Image found, clicking image '" + sImageId + "' in frame '" + sFrameName + "'", 0);

            System.Threading.Thread.Sleep(3000);
            element.click();

            bFoundAndClicked = true;
          }
        }
      }

      if (bFoundAndClicked == false)
      {
        WriteCaptureLogMessage("Image '" + sImageId + "' not found in frame '" + sFrameName + "'", 0);
      }

      WriteCaptureLogMessage("IE Driver method ClickImageInFrame() complete", 0);

      return bFoundAndClicked;
    }

    /// <summary>
    /// Frame version of ClickCheckbox. Every matching INPUT is clicked, and the match is
    /// case-sensitive and must lie above index 0.
    /// </summary>
    public void ClickCheckBoxInFrame(string sFrameName, string sCheckBoxName)
    {
      WriteCaptureLogMessage("IE Driver method ClickCheckBoxInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.Equals("INPUT"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.IndexOf(sCheckBoxName) > 0)
          {
            WriteCaptureLogMessage("Found check box '" + szElementContents + "' in frame '" + sFrameName + "', clicking it", 0);
            element.click();
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method ClickCheckBoxInFrame() complete", 0);
    }

    /// <summary>
    /// Focuses, then assigns a value to the first input matching the name or id inside the frame.
    /// As with SetEditBoxValue, no change or key events are raised.
    /// </summary>
    public void SetEditBoxInFrame(string sFrameName, string sEditBoxName, string sValue)
    {
      WriteCaptureLogMessage("IE Driver method SetEditBoxInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      HTMLInputElement element = (HTMLInputElement)doc.all.item(sEditBoxName, 0);

      WriteCaptureLogMessage("Setting focus on edit box '" + sEditBoxName + "' in frame '" + sFrameName + "'", 0);
      element.focus();

      WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
      element.value = sValue;

      WriteCaptureLogMessage("IE Driver method SetEditBoxInFrame() complete", 0);
    }

    /// <summary>
    /// Frame version of ClickAndSetEditBox: it clicks the input instead of focusing it, then
    /// assigns the value.
    /// </summary>
    public void ClickAndSetEditBoxInFrame(string sFrameName, string sEditBoxName, string sValue)
    {
      WriteCaptureLogMessage("IE Driver method ClickAndSetEditBoxInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      HTMLInputElement element = (HTMLInputElement)doc.all.item(sEditBoxName, 0);

      WriteCaptureLogMessage("Clicking edit box '" + sEditBoxName + "' in frame '" + sFrameName + "'", 0);
      element.click();

      WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
      element.value = sValue;

      WriteCaptureLogMessage("IE Driver method ClickAndSetEditBoxInFrame() complete", 0);
    }

    /// <summary>
    /// Nested-frame version of SetEditBoxInFrame. The document is reached by walking the whole
    /// frame list first.
    /// </summary>
    public void SetEditBoxInFrameList(ArrayList alFrameList, string sEditBoxName, string sValue)
    {
      WriteCaptureLogMessage("IE Driver method SetEditBoxInFrameList() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrameList(alFrameList);

      HTMLInputElement element = (HTMLInputElement)doc.all.item(sEditBoxName, 0);

      WriteCaptureLogMessage("Setting focus on edit box '" + sEditBoxName + "' in frame list", 0);
      element.focus();

      WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
      element.value = sValue;

      WriteCaptureLogMessage("IE Driver method SetEditBoxInFrameList() complete", 0);
    }

    /// <summary>
    /// Nested-frame version of ClickAndSetEditBoxInFrame, using the same click then assign order.
    /// </summary>
    public void ClickAndSetEditBoxInFrameList(ArrayList alFrameList, string sEditBoxName, string sValue)
    {
      WriteCaptureLogMessage("IE Driver method ClickAndSetEditBoxInFrameList() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrameList(alFrameList);

      HTMLInputElement element = (HTMLInputElement)doc.all.item(sEditBoxName, 0);

      WriteCaptureLogMessage("Clicking edit box '" + sEditBoxName + "' in frame list", 0);
      element.click();

      WriteCaptureLogMessage("Setting value '" + sValue + "' on edit box '" + sEditBoxName + "'", 0);
      element.value = sValue;

      WriteCaptureLogMessage("IE Driver method ClickAndSetEditBoxInFrameList() complete", 0);
    }

    /// <summary>
    /// Same algorithm as SetDropBoxValueAlternate, run in the document reached through the frame
    /// list. It has no branch for options with null text, so the option texts are read and trimmed
    /// directly.
    /// </summary>
    public bool SetDropBoxValueInFrameList(ArrayList alFrameList, string sDropBoxName, string sSelectValue)
    {
      WriteCaptureLogMessage("IE Driver method SetDropBoxValueInFrameList() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrameList(alFrameList);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = e.Current as IHTMLElement;

        if (element.tagName.ToUpper().Equals("OPTION") &&
            element.outerHTML.ToUpper().IndexOf("SELECTED") > 0 &&
            element.parentElement.outerHTML.ToUpper().IndexOf(sDropBoxName.ToUpper()) > 0)
        {
          while (e.MoveNext())
          {
            IHTMLElement option = e.Current as IHTMLElement;

            if (option.tagName.ToUpper().Equals("OPTION"))
            {
              if (option.innerText.Trim().ToUpper().IndexOf(sSelectValue.Trim().ToUpper()) >= 0 ||
                  option.outerText.Trim().ToUpper().IndexOf(sSelectValue.Trim().ToUpper()) >= 0)
              {
                WriteCaptureLogMessage("Found option '" + sSelectValue + "' for drop box '" + sDropBoxName + "' in frame list", 0);
                WriteCaptureLogMessage("IE Driver method SelectDropBoxValueInFrameList() complete", 0);
                element.innerText = option.innerText;
                element.outerText = option.outerText;
                return true;
              }
              
              if (option.innerText.Trim().Length == 0 &&
                  option.outerText.Trim().Length == 0)
              {
                WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "' in frame list", 0);
                WriteCaptureLogMessage("IE Driver method SetDropBoxValueInFrameList() complete", 0);
                return false;
              }

              option.innerText = "";
              option.outerText = "";
            }
          }
        }
      }

      WriteCaptureLogMessage("Could not find option '" + sSelectValue + "' for drop box '" + sDropBoxName + "' in frame list", 0);
      WriteCaptureLogMessage("IE Driver method SetDropBoxValueInFrameList() complete", 0);

      return false;
    }

    /// <summary>
    /// Submits the first form in the frame whose name or id matches, and returns true whenever no
    /// exception occurs.
    /// </summary>
    public bool SubmitFormInFrame(string sFrameName, string sFormName)
    {
      WriteCaptureLogMessage("IE Driver method SubmitFormInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLFormElement form = (IHTMLFormElement)doc.all.item(sFormName, 0);

      WriteCaptureLogMessage("Submitting form '" + sFormName + "' in frame '" + sFrameName + "'", 0);
      form.submit();

      WriteCaptureLogMessage("IE Driver method SubmitFormInFrame() complete", 0);

      return true;
    }

    /// <summary>
    /// Submits every FORM in the frame whose outerHTML contains sFormContents above index 0,
    /// ignoring case. It keeps scanning after the first submit, and it reports whether any form
    /// matched.
    /// </summary>
    public bool SubmitFormInFrameByContents(string sFrameName, string sFormContents)
    {
      WriteCaptureLogMessage("IE Driver method SubmitFormInFrameByContents() accessed", 0);

      bool bFound = false;

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("FORM"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sFormContents.ToUpper()) > 0)
          {
            IHTMLFormElement form = (IHTMLFormElement)element;

            WriteCaptureLogMessage("Submitting form containing '" + sFormContents + "' in frame '" + sFrameName + "'", 0);
            form.submit();

            bFound = true;
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method SubmitFormInFrameByContents() complete", 0);

      return bFound;
    }

    /// <summary>
    /// Nested-frame version of SubmitFormInFrame. It takes the first form whose name or id matches
    /// in the innermost document.
    /// </summary>
    public bool SubmitFormInFrameList(ArrayList alFrameList, string sFormName)
    {
      WriteCaptureLogMessage("IE Driver method SubmitFormInFrameList() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrameList(alFrameList);

      IHTMLFormElement form = (IHTMLFormElement)doc.all.item(sFormName, 0);

      WriteCaptureLogMessage("Submitting form '" + sFormName + "'", 0);
      form.submit();

      WriteCaptureLogMessage("IE Driver method SubmitFormInFrameList() complete", 0);

      return true;
    }

    /// <summary>
    /// Scans every element's innerText in the frame without stopping early. The result is the same
    /// as stopping at the first hit, because the flag only ever turns true.
    /// </summary>
    public bool CheckFrameForMessage(string sFrameName, string sMessage)
    {
      WriteCaptureLogMessage("IE Driver method CheckFrameForMessage() accessed", 0);

      bool bFound = false;

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for message string '" + sMessage + "' in frame '" + sFrameName + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.innerText != null)
        {
          if (element.innerText.ToUpper().IndexOf(sMessage.ToUpper()) >= 0)
          {
            bFound = true;
          }
        }
      }

      if (bFound == true)
      {
        WriteCaptureLogMessage("Message string '" + sMessage + "' was found in frame '" + sFrameName + "'", 0);
      }
      else
      {
        WriteCaptureLogMessage("Message string '" + sMessage + "' was not found in frame '" + sFrameName + "'", 0);
      }

      WriteCaptureLogMessage("IE Driver method CheckFrameForMessage() complete", 0);

      return bFound;
    }

    /// <summary>
    /// Same full scan as CheckFrameForMessage, in the document reached through the frame list.
    /// </summary>
    public bool CheckFrameListForMessage(ArrayList alFrameList, string sMessage)
    {
      WriteCaptureLogMessage("IE Driver method CheckFrameListForMessage() accessed", 0);

      bool bFound = false;

      IHTMLDocument2 doc = GetDocument2FromFrameList(alFrameList);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for message string '" + sMessage + "' in frame list", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.innerText != null)
        {
          if (element.innerText.ToUpper().IndexOf(sMessage.ToUpper()) >= 0)
          {
            bFound = true;
          }
        }
      }

      if (bFound == true)
      {
        WriteCaptureLogMessage("Message string '" + sMessage + "' was found in frame list", 0);
      }
      else
      {
        WriteCaptureLogMessage("Message string '" + sMessage + "' was not found in frame list", 0);
      }

      WriteCaptureLogMessage("IE Driver method CheckFrameListForMessage() complete", 0);

      return bFound;
    }

    /// <summary>
    /// Finds the first B whose text contains sBoldText, then returns the innerText of the next TD
    /// in document order. A B usually sits inside its own cell, which precedes it, so the following
    /// cell is returned. For example, a row with a cell holding bold "Total" and a next cell
    /// holding "42" returns "42".
    /// </summary>
    public string GetTableDataAfterBoldTextInFrame(string sFrameName, string sBoldText)
    {
      WriteCaptureLogMessage("IE Driver method GetTableDataAfterBoldTextInFrame() accessed", 0);

      bool bFoundBoldText = false;
      string szData = "";

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for bold text '" + sBoldText + "' in frame '" + sFrameName + "'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("B"))
        {
          string szElementContents = element.innerText;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sBoldText.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Found bold text '" + szElementContents + "' in frame '" + sFrameName + "'", 0);
            bFoundBoldText = true;
          }
        }

        if (element.tagName.ToUpper().Equals("TD") &
            bFoundBoldText == true)
        {
          szData = element.innerText;

          WriteCaptureLogMessage("Found table data '" + szData + "' in frame '" + sFrameName + "'", 0);
          break;
        }
      }

      WriteCaptureLogMessage("IE Driver method GetTableDataAfterBoldTextInFrame() complete", 0);

      return szData;
    }

    /// <summary>
    /// The reverse of GetTableDataAfterBoldTextInFrame. The first TD whose text contains
    /// sTableDataMatch sets a flag, and the next B visited supplies its innerText. A bold element
    /// inside that same cell qualifies: a cell "Status: Open" with "Open" in bold returns "Open"
    /// for "Status".
    /// </summary>
    public string GetBoldTextFromTableDataInFrameList(ArrayList alFrameList, string sTableDataMatch)
    {
      WriteCaptureLogMessage("IE Driver method GetBoldTextFromTableDataInFrameList() accessed", 0);

      bool bFoundTableData = false;
      string szBoldText = "";

      IHTMLDocument2 doc = GetDocument2FromFrameList(alFrameList);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      WriteCaptureLogMessage("Searching for bold text '" + szBoldText + "' in frame list'", 0);

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("TD"))
        {
          string szElementContents = element.innerText;

          if (szElementContents != null &&
              szElementContents.ToUpper().IndexOf(sTableDataMatch.ToUpper()) >= 0)
          {
            WriteCaptureLogMessage("Found table data match '" + sTableDataMatch + "' in frame list", 0);
            bFoundTableData = true;
          }
        }

        if (element.tagName.ToUpper().Equals("B") &
            bFoundTableData == true)
        {
          szBoldText = element.innerText;

          WriteCaptureLogMessage("Found bold text '" + szBoldText + "' in frame list", 0);
          break;
        }
      }

      WriteCaptureLogMessage("IE Driver method GetBoldTextFromTableDataInFrameList() complete", 0);

      return szBoldText;
    }

    /// <summary>
    /// Writes the frame body's rendered text to the file, creating or overwriting it.
    /// </summary>
    public void CreateTextFileFromDocumentInFrame(string sFrameName, string sFilePathName)
    {
      WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocumentInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      StreamWriter wrtMyTextFile = new StreamWriter(sFilePathName);
      wrtMyTextFile.Write(doc.body.innerText);
      wrtMyTextFile.Close();

      WriteCaptureLogMessage("IE Driver method CreateTextFileFromDocumentInFrame() complete", 0);
    }

    /// <summary>
    /// Frame version of GetExactFileNames. It adds the innerHTML of each anchor whose markup
    /// contains a type string above index 0, once for each type matched.
    /// </summary>
    public void GetExactFileNamesInFrame(string sFrameName, ArrayList alFileNames, ArrayList alFileTypes)
    {
      WriteCaptureLogMessage("IE Driver method GetExactFileNamesInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) > 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetExactFileNamesInFrame() complete", 0);
    }

    /// <summary>
    /// Frame version of GetFileNamesByTableAndRange, with the same pairing of the latest anchor
    /// with the cells that follow it.
    /// </summary>
    public void GetFileNamesByTableAndRangeInFrame(string sFrameName, ArrayList alFileNames, ArrayList alFileTypes, ArrayList alRange)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRangeInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      string szElementInnerHtml = "";
      string szElementInnerText = "";
      bool bFoundFileType = false;

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("A"))
        {
          bFoundFileType = false;

          szElementInnerHtml = element.innerHTML;
          szElementInnerText = element.innerText;

          if (szElementInnerHtml != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementInnerHtml.ToUpper().IndexOf(s.ToUpper()) >= 0)
              {
                bFoundFileType = true;
              }
            }
          }
        }

        if (element.tagName.ToUpper().Equals("TD") &
            bFoundFileType == true)
        {
          szElementInnerHtml = element.innerHTML;

          if (szElementInnerHtml != null)
          {
            foreach (string r in alRange)
            {
              if (r != null &&
                  szElementInnerHtml.ToUpper().IndexOf(r.ToUpper()) >= 0)
              {
                WriteCaptureLogMessage("Found file name '" + szElementInnerText + "'", 0);

                alFileNames.Add(szElementInnerText);

                szElementInnerHtml = "";
                szElementInnerText = "";
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesByTableAndRangeInFrameInFrame() complete", 0);
    }

    /// <summary>
    /// Remembers the id of the most recent TD whose outerHTML contains a type string. Each matching
    /// anchor is then paired with that id. The cell that holds a link includes the link's markup,
    /// so it is visited and sets the id just before the anchor. The two lists grow together, and an
    /// id carries forward until another matching cell replaces it.
    /// </summary>
    public void GetFileNamesAndIdsFromTableDataInFrame(string sFrameName, ArrayList alFileNames, ArrayList alFileIds, ArrayList alFileTypes)
    {
      WriteCaptureLogMessage("IE Driver method GetFileNamesAndIdsFromTableDataInFrame() accessed", 0);

      IHTMLDocument2 doc = GetDocument2FromFrame(sFrameName);

      IHTMLElement element;
      IHTMLElementCollection allElements = doc.all;
      IEnumerator e = allElements.GetEnumerator();

      string szFileId = "";

      while (e.MoveNext())
      {
        element = (IHTMLElement)e.Current;

        if (element.tagName.ToUpper().Equals("TD"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) >= 0)
              {
                WriteCaptureLogMessage("Found file id '" + element.id + "'", 0);

                szFileId = element.id;
              }
            }
          }
        }

        if (element.tagName.ToUpper().Equals("A"))
        {
          string szElementContents = element.outerHTML;

          if (szElementContents != null)
          {
            foreach (string s in alFileTypes)
            {
              if (s != null &&
                  szElementContents.ToUpper().IndexOf(s.ToUpper()) >= 0)
              {
                WriteCaptureLogMessage("Found file name '" + element.innerHTML + "'", 0);

                alFileNames.Add(element.innerHTML);
                alFileIds.Add(szFileId);
              }
            }
          }
        }
      }

      WriteCaptureLogMessage("IE Driver method GetFileNamesAndIdsFromTableDataInFrame() complete", 0);
    }

    #endregion HtmlDocumentControlMethods

    #region TransferAndShellMethods

    // Uploads the file to a http server
    public void UploadFile(string sUri, string sFilePath)
    {
      // Sends the file to the URI with WebClient, which uses POST by default. The server's
      // response body is discarded, and failures surface as exceptions to the caller.
      WebClient client = new WebClient();
      client.UploadFile(sUri, sFilePath);
    }

    // Downloads file to local computer (No username and password required)
    public void DownloadFile(string sUri, string sFilePath)
    {
      // Downloads the URI to sFilePath, replacing any existing file. No credentials are supplied.
      WebClient client = new WebClient();
      client.DownloadFile(sUri, sFilePath);
    }

    // Downloads file to local computer when username and password is required
    public void DownloadFile(string sUri, string sFilePath, string sUsername, string sPassword)
    {
      // The credentials are registered for this URI prefix and the Basic scheme only. They are
      // used when the server issues a Basic challenge for that address.
      WebClient client = new WebClient();
      NetworkCredential nwCredential = new NetworkCredential(sUsername, sPassword);
      CredentialCache cacheCredential = new CredentialCache();
      cacheCredential.Add(new Uri(sUri), "Basic", nwCredential);
      client.Credentials = cacheCredential;
      client.DownloadFile(sUri, sFilePath);
    }

    /// <summary>
    /// Streams an HTTP response to a file in 256-byte chunks, creating or truncating the target. On
    /// any failure it closes what was opened and rethrows the original exception, so a partly
    /// written file can remain.
    /// </summary>
    public void DownloadFileAlternate(string sUri, string sFilePath)
    {
      HttpWebResponse response = null;
      FileStream fs = null;

      try
      {
        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(sUri);
        // The 10-second limit applies to waiting for the response in GetResponse.
        request.Timeout = 10000;
        // This setting only concerns data written to the request body, and this request never
        // opens one.
        request.AllowWriteStreamBuffering = false;

        response = (HttpWebResponse)request.GetResponse();

        Stream streamResponse = response.GetResponseStream();
        fs = new FileStream(sFilePath, FileMode.Create);
        byte[] bytBuffer = new byte[256];

        // Read can return fewer bytes than requested before the end of the stream, and it returns
        // 0 only at the end. Only iBytesRead bytes are written each time, so a 600-byte body may
        // arrive as 256, 256 and 88.
        int iBytesRead = streamResponse.Read(bytBuffer, 0, bytBuffer.Length);

        while (iBytesRead > 0)
        {
          fs.Write(bytBuffer, 0, iBytesRead);
          iBytesRead = streamResponse.Read(bytBuffer, 0, bytBuffer.Length);
        }

        fs.Close();
        streamResponse.Close();
        response.Close();
      }
      catch (Exception)
      {
        if (fs != null)
        {
          fs.Close();
        }
        if (response != null)
        {
          response.Close();
        }
        // A bare throw rethrows the caught exception with its original stack trace.
        throw;
      }
    }

    /// <summary>
    /// Enumerates all shell windows as browser objects and matches on their LocationName, ignoring
    /// case. The loop does not break, so the last matching window is returned, or null if none
    /// matches.
    /// </summary>
    public InternetExplorer GetIeBrowserInterfaceByTitle(string sTitle)
    {
      WriteCaptureLogMessage("IE Driver method GetIeBrowserInterfaceByTitle() accessed", 0);

      InternetExplorer ieTarget = null;

      ShellWindows swlist = new ShellWindowsClass();

      foreach (InternetExplorer ie in swlist)
      {
        string szTitle = ie.LocationName;
        
        if (szTitle != null &&
            szTitle.ToUpper().IndexOf(sTitle.ToUpper()) >= 0)
        {
          ieTarget = ie;
        }
      }

      WriteCaptureLogMessage("IE Driver method GetIeBrowserInterfaceByTitle() complete", 0);

      return ieTarget;
    }

    /// <summary>
    /// Closes the browser window found by GetIeBrowserInterfaceByTitle, if any, and reports whether
    /// one was found and told to quit.
    /// </summary>
    public bool CheckForAndCloseNewIeWindow(string sTitle)
    {
      WriteCaptureLogMessage("IE Driver method CheckForAndCloseNewIeWindow() accessed", 0);

      bool bSuccess = false;

      InternetExplorer ieTarget = GetIeBrowserInterfaceByTitle(sTitle);

      if (ieTarget != null)
      {
        WriteCaptureLogMessage("Obtained interface to IE session '" + ieTarget.LocationURL + "'", 0);

        ieTarget.Quit();
        bSuccess = true;
      }

      WriteCaptureLogMessage("IE Driver method CheckForAndCloseNewIeWindow() complete", 0);

      return bSuccess;
    }

    /// <summary>
    /// Finds the browser window by title, writes its body text to the file, and then quits that
    /// window. If no window matches it returns false and writes no file.
    /// </summary>
    public bool CreateTextFileFromNewIeWindow(string sTitle, string sFilePathName)
    {
      WriteCaptureLogMessage("IE Driver method CreateTextFileFromNewIeWindow() accessed", 0);

      bool bSuccess = false;

      InternetExplorer ieTarget = GetIeBrowserInterfaceByTitle(sTitle);

      if (ieTarget != null)
      {
        WriteCaptureLogMessage("Obtained interface to IE session '" + ieTarget.LocationURL + "'", 0);

        // The cast assumes the window shows an HTML document. Another kind of content makes it
        // throw InvalidCastException.
        HTMLDocument doc = (HTMLDocument)ieTarget.Document;

        StreamWriter wrtMyTextFile = new StreamWriter(sFilePathName);
        wrtMyTextFile.Write(doc.body.innerText);
        wrtMyTextFile.Close();

        ieTarget.Quit();
        bSuccess = true;
      }

      WriteCaptureLogMessage("IE Driver method CreateTextFileFromNewIeWindow() complete", 0);

      return bSuccess;
    }

    #region AdditionalMethods

    /// <summary>
    /// Gets the document object from a window handle. It registers the WM_HTML_GETOBJECT message,
    /// sends it with a one-second timeout that gives up if the window is hung, and converts the
    /// returned result into an IHTMLDocument2. A zero handle returns null without a log entry. Any
    /// failure is logged and also returns null.
    /// </summary>
    public IHTMLDocument2 GetIeDocumentFromHwnd(IntPtr hWnd)
    {
      try
      {
        uint lMsg = 0;
        UIntPtr res = UIntPtr.Zero;
        IHTMLDocument2 doc = null;

        if (hWnd != IntPtr.Zero)
        {
          lMsg = NativeWin32.RegisterWindowMessage("WM_HTML_GETOBJECT");

          // The reply arrives in res. A zero result means the window gave no document, and that
          // case leads to the exception below.
          NativeWin32.SendMessageTimeout(
              hWnd,
              lMsg,
              IntPtr.Zero,
              IntPtr.Zero,
              NativeWin32.SMTO_ABORTIFHUNG,
              1000,
              out res);

          if (res != UIntPtr.Zero)
          {
            doc = (IHTMLDocument2)NativeWin32.ObjectFromLresult(
                res,
                typeof(IHTMLDocument2).GUID,
                IntPtr.Zero);

          }

          if (doc == null)
          {
            // Thrown inside the try and caught below, so callers get null plus a log entry rather
            // than this exception.
            throw new COMException("Unable to cast an object of type IHTMLDocument");
          }
        }

        return doc;
      }
      catch (Exception exc)
      {
        WriteCaptureLogMessage("GetIeDocumentFromHwnd() " + exc.Message, 0);

        return null;
      }
    }

    public string GetInnerHtmlFromHwnd(IntPtr hWnd)
    {
      // Returns the body markup of the document behind the handle. If the lookup fails and returns
      // null, this line throws NullReferenceException.
      return GetIeDocumentFromHwnd(hWnd).body.innerHTML;
    }

    public void ClickActiveElementFromHwnd(IntPtr hWnd)
    {
      // Clicks whatever element has focus in that document. It has the same null behavior as
      // GetInnerHtmlFromHwnd.
      GetIeDocumentFromHwnd(hWnd).activeElement.click();
    }

    #endregion AdditionalMethods
    
    #region MiscMethods

    /// <summary>
    /// Deserialiazation utility method
    /// </summary>
    public static object DeserializeBase64(string sString)
    {
      // lenght of source ( we will drop additional appended characters ) is <len>:<source>
      int len;
      // get index of first colon
      int tempIdx = sString.IndexOf(':');
      // Input format is "<len>:<base64>". The decimal length before the first colon limits the
      // stream to the first len decoded bytes and ignores any extra bytes. Without a colon,
      // IndexOf returns -1 and Substring throws. A len larger than the decoded data makes the
      // MemoryStream constructor throw. BinaryFormatter then rebuilds whatever object graph the
      // bytes describe.
      len = Convert.ToInt32(sString.Substring(0, tempIdx));
      // set buffer to length of source
      MemoryStream mem = new MemoryStream(Convert.FromBase64String(sString.Substring(tempIdx + 1)), 0, len);
      // create formatter
      BinaryFormatter formatter = new BinaryFormatter();
      // deserialize stream
      return formatter.Deserialize(mem);
    }

    #endregion MiscMethods

    #endregion TransferAndShellMethods
  }
}
