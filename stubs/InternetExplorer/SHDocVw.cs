// Stand-in for Internet Explorer (SHDocVw): the browser windows that IeDriver and WebDriver drive through COM.
// Pages are fetched for real (HttpWebRequest for http and https, the file itself for file: URLs) and parsed
// by mshtml.HTMLDocumentClass; there is no script engine and no screen. Loading is synchronous.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using mshtml;

namespace SHDocVw
{
	public class InternetExplorer
	{
		internal static readonly List<InternetExplorer> OpenWindows = new List<InternetExplorer>();
		static int iLastHwnd = 0x10000;

		internal readonly HTMLWindow2Class window;
		readonly List<Uri> history = new List<Uri>();
		int iHistoryPosition = -1;

		public InternetExplorer()
		{
			lock (OpenWindows)
			{
				iLastHwnd += 0x10;
				HWND = iLastHwnd;
				OpenWindows.Add(this);
			}
			window = new HTMLWindow2Class(this, null, "");
			window.Navigate(new Uri("about:blank"), "GET", null, false);
		}

		public void Navigate2(ref object URL, ref object Flags, ref object TargetFrameName, ref object PostData, ref object Headers)
		{
			window.Navigate(new Uri((string)URL), "GET", null, true);
		}

		public object Document { get { return window.doc; } }
		public tagREADYSTATE ReadyState { get { return tagREADYSTATE.READYSTATE_COMPLETE; } }
		public bool Busy { get { return false; } }
		public string LocationURL { get { return window.url.AbsoluteUri; } }
		public string LocationName { get { return window.doc.Title ?? LocationURL; } }
		public bool Visible { get; set; }
		public int HWND { get; private set; }

		public void Quit()
		{
			lock (OpenWindows)
			{
				OpenWindows.Remove(this);
			}
		}

		public void Stop()
		{
		}

		public void Refresh()
		{
			window.Navigate(window.url, "GET", null, false);
		}

		public void GoBack()
		{
			if (iHistoryPosition > 0)
			{
				window.Navigate(history[--iHistoryPosition], "GET", null, false);
			}
		}

		public void GoForward()
		{
			if (iHistoryPosition < history.Count - 1)
			{
				window.Navigate(history[++iHistoryPosition], "GET", null, false);
			}
		}

		// a page loaded in the window itself (not a frame, a download or a history step)
		internal void Record(Uri url)
		{
			history.RemoveRange(iHistoryPosition + 1, history.Count - iHistoryPosition - 1);
			history.Add(url);
			iHistoryPosition = history.Count - 1;
		}
	}

	public interface ShellWindows : IEnumerable
	{
	}

	// the IE windows of this process that are open
	public class ShellWindowsClass : ShellWindows
	{
		public IEnumerator GetEnumerator()
		{
			lock (InternetExplorer.OpenWindows)
			{
				return InternetExplorer.OpenWindows.ToArray().GetEnumerator();
			}
		}
	}

	// fetches pages; saves what is not a page into IE's download directory
	internal static class Web
	{
		static readonly CookieContainer cookies = new CookieContainer();

		// the page's HTML, with url set to where it ended; null where the response was a download
		internal static string Load(ref Uri url, string sMethod, string sBody)
		{
			if (url.Scheme == "about")
			{
				return "<html><head></head><body></body></html>";
			}
			if (url.IsFile)
			{
				string sPath = url.LocalPath;
				if (!File.Exists(sPath))
				{
					return CannotDisplay(ref url, "The file " + sPath + " was not found");
				}
				if (sPath.EndsWith(".htm", StringComparison.OrdinalIgnoreCase) || sPath.EndsWith(".html", StringComparison.OrdinalIgnoreCase))
				{
					return File.ReadAllText(sPath);
				}
				File.Copy(sPath, Path.Combine(DownloadDirectory(), Path.GetFileName(sPath)), true);
				return null;
			}

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.CookieContainer = cookies;
			request.Method = sMethod;
			HttpWebResponse response;
			try
			{
				if (sBody != null)
				{
					byte[] bytBody = Encoding.UTF8.GetBytes(sBody);
					request.ContentType = "application/x-www-form-urlencoded";
					using (Stream stream = request.GetRequestStream())
					{
						stream.Write(bytBody, 0, bytBody.Length);
					}
				}
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				if (e.Response == null)
				{
					return CannotDisplay(ref url, e.Message);
				}
				// an HTTP error: the page shows what the server sent
				using (HttpWebResponse error = (HttpWebResponse)e.Response)
				{
					url = error.ResponseUri;
					return Read(error);
				}
			}

			using (response)
			{
				url = response.ResponseUri;
				string sDisposition = response.Headers["Content-Disposition"] ?? "";
				if ((response.ContentType ?? "").StartsWith("text/html", StringComparison.OrdinalIgnoreCase) && sDisposition.IndexOf("attachment", StringComparison.OrdinalIgnoreCase) < 0)
				{
					return Read(response);
				}
				Match name = Regex.Match(sDisposition, "filename=\"?([^\";]+)", RegexOptions.IgnoreCase);
				string sName = name.Success ? name.Groups[1].Value.Trim() : Uri.UnescapeDataString(Path.GetFileName(url.LocalPath));
				using (Stream stream = response.GetResponseStream())
				using (FileStream file = File.Create(Path.Combine(DownloadDirectory(), sName)))
				{
					stream.CopyTo(file);
				}
				return null;
			}
		}

		static string Read(HttpWebResponse response)
		{
			using (StreamReader reader = new StreamReader(response.GetResponseStream()))
			{
				return reader.ReadToEnd();
			}
		}

		// IE's own page for a connection that failed
		static string CannotDisplay(ref Uri url, string sReason)
		{
			url = new Uri("res://ieframe.dll/dnserror.htm");
			return "<html><head><title>Internet Explorer cannot display the webpage</title></head><body><p>Internet Explorer cannot display the webpage</p><p>"
				+ WebUtility.HtmlEncode(sReason) + "</p></body></html>";
		}

		// HKCU\Software\Microsoft\Internet Explorer "Download Directory", else the user's Downloads folder
		static string DownloadDirectory()
		{
			string sDirectory = null;
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
			{
				if (key != null)
				{
					sDirectory = key.GetValue("Download Directory") as string;
				}
			}
			if (string.IsNullOrEmpty(sDirectory))
			{
				sDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
			}
			Directory.CreateDirectory(sDirectory);
			return sDirectory;
		}
	}
}
