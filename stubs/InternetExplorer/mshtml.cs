// Stand-in for Internet Explorer (mshtml): the document, its elements and frames, parsed with HtmlAgilityPack.
// Clicks follow links and submit forms, submits send the form's fields; there is no script engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using HtmlAgilityPack;
using SHDocVw;

namespace mshtml
{
	/// <summary>
	/// Pages are modelled over an HtmlAgilityPack tree. Each HTMLWindow2Class holds an
	/// HTMLDocumentClass, which hands out one cached wrapper per element node. Links and form
	/// submits go back through the window, which loads the next page with Web.Load and replaces its
	/// document, frames included.
	/// </summary>
	public enum tagREADYSTATE
	{
		READYSTATE_UNINITIALIZED = 0,
		READYSTATE_LOADING = 1,
		READYSTATE_LOADED = 2,
		READYSTATE_INTERACTIVE = 3,
		READYSTATE_COMPLETE = 4
	}

	public interface IHTMLElement
	{
		string tagName { get; }
		string id { get; }
		string outerHTML { get; }
		string innerHTML { get; }
		string innerText { get; set; }
		string outerText { get; set; }
		IHTMLElement parentElement { get; }
		void click();
	}

	public interface DispHTMLInputElement
	{
		string value { get; set; }
		string outerText { get; set; }
		string outerHTML { get; }
		IHTMLFormElement form { get; }
		void click();
		void focus();
		void setActive();
		void clearAttributes();
	}

	public interface HTMLInputElement : DispHTMLInputElement
	{
	}

	public interface DispHTMLSelectElement
	{
		object document { get; }
	}

	public interface HTMLSelectElement : DispHTMLSelectElement
	{
	}

	public interface IHTMLFormElement
	{
		void submit();
	}

	public interface HTMLFormElement : IHTMLFormElement
	{
	}

	public interface IHTMLElementCollection : IEnumerable
	{
		int length { get; }
		object item(object name, object index);
	}

	public interface IHTMLDocument2
	{
		IHTMLElementCollection all { get; }
		IHTMLElement body { get; }
		IHTMLElement activeElement { get; }
		FramesCollection frames { get; }
	}

	public interface IHTMLDocument4
	{
		object CreateEventObject(ref object pvarEventObject);
		bool FireEvent(string bstrEventName, ref object pvarEventObject);
	}

	public interface DispHTMLDocument
	{
		IHTMLElementCollection all { get; }
		IHTMLElement body { get; }
		IHTMLElement activeElement { get; }
		FramesCollection frames { get; }
		object Script { get; }
		IHTMLElement getElementById(string v);
		IHTMLElementCollection getElementsByTagName(string v);
		/// <summary>
		/// Only "Refresh" is handled and every other command gives false, whereas IE also carries
		/// out commands such as SelectAll or Copy.
		/// </summary>
		bool execCommand(string cmdID, bool showUI, object value);
		/// <summary>
		/// The name, features and replace arguments are ignored here, while IE uses them to name
		/// and shape the new window.
		/// </summary>
		object open(string url, object name, object features, object replace);
	}

	public interface HTMLDocument : DispHTMLDocument
	{
	}

	public interface IHTMLWindow2
	{
		IHTMLDocument2 document { get; }
	}

	// a frame's windows, by name or index
	public class FramesCollection
	{
		readonly List<HTMLWindow2Class> frames;

		internal FramesCollection(List<HTMLWindow2Class> framesIn)
		{
			frames = framesIn;
		}

		public object item(ref object pvarIndex)
		{
			string sName = pvarIndex as string;
			if (sName != null)
			{
				return frames.FirstOrDefault(f => f.name == sName);
			}
			int i = Convert.ToInt32(pvarIndex);
			return i >= 0 && i < frames.Count ? frames[i] : null;
		}
	}

	// a window that holds a document: an IE window's own, or a frame's
	public class HTMLWindow2Class : IHTMLWindow2
	{
		internal readonly InternetExplorer browser;
		internal readonly HTMLWindow2Class parent;
		internal readonly string name;
		internal HTMLDocumentClass doc;
		internal Uri url;

		internal HTMLWindow2Class(InternetExplorer browserIn, HTMLWindow2Class parentIn, string nameIn)
		{
			browser = browserIn;
			parent = parentIn;
			name = nameIn;
		}

		public IHTMLDocument2 document { get { return doc; } }

		HTMLWindow2Class Top { get { return parent == null ? this : parent.Top; } }

		internal void Navigate(Uri target, string sMethod, string sBody, bool bRecord)
		{
			Uri final = target;
			string sHtml = Web.Load(ref final, sMethod, sBody);
			if (sHtml == null)
			{
				// a download: the window stays on its page
				return;
			}
			url = final;
			doc = new HTMLDocumentClass(this, sHtml);
			if (parent == null && bRecord)
			{
				browser.Record(final);
			}
		}

		// a link or form with this target: the window itself, a frame that it names, or a new IE window
		internal void NavigateTarget(string sTarget, Uri target, string sMethod, string sBody)
		{
			HTMLWindow2Class window = this;
			if (sTarget == "_top")
			{
				window = Top;
			}
			else if (sTarget == "_parent")
			{
				window = parent ?? this;
			}
			else if (!string.IsNullOrEmpty(sTarget) && sTarget != "_self")
			{
				window = sTarget == "_blank" ? null : Top.FindFrame(sTarget);
			}
			if (window == null)
			{
				window = new InternetExplorer().window;
			}
			window.Navigate(target, sMethod, sBody, true);
		}

		HTMLWindow2Class FindFrame(string sName)
		{
			foreach (HTMLWindow2Class frame in doc.frameWindows)
			{
				HTMLWindow2Class found = frame.name == sName ? frame : frame.FindFrame(sName);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}
	}

	public class HTMLDocumentClass : HTMLDocument, IHTMLDocument2, IHTMLDocument4
	{
		static HTMLDocumentClass()
		{
			// forms and options hold their contents, as in IE
			HtmlNode.ElementsFlags.Remove("form");
			HtmlNode.ElementsFlags.Remove("option");
		}

		internal readonly HTMLWindow2Class window;
		internal readonly List<HTMLWindow2Class> frameWindows = new List<HTMLWindow2Class>();
		readonly HtmlDocument html = new HtmlDocument();
		readonly Dictionary<HtmlNode, HTMLElementClass> elements = new Dictionary<HtmlNode, HTMLElementClass>();
		internal HTMLElementClass active;

		internal HTMLDocumentClass(HTMLWindow2Class windowIn, string sHtml)
		{
			window = windowIn;
			html.LoadHtml(sHtml);
			foreach (HtmlNode select in Nodes("select"))
			{
				if (select.Attributes["multiple"] == null)
				{
					HTMLElementClass.SelectFirstOptionIfNone(select);
				}
			}
			foreach (HtmlNode frame in Nodes("frame").Concat(Nodes("iframe")))
			{
				string sSrc = frame.GetAttributeValue("src", "");
				if (sSrc != "")
				{
					HTMLWindow2Class frameWindow = new HTMLWindow2Class(window.browser, window, frame.GetAttributeValue("name", frame.Id));
					frameWindows.Add(frameWindow);
					frameWindow.Navigate(Resolve(sSrc), "GET", null, false);
				}
			}
		}

		internal Uri Url { get { return window.url; } }

		internal string Title
		{
			get
			{
				HtmlNode title = Nodes("title").FirstOrDefault();
				return title == null || title.InnerText.Trim() == "" ? null : WebUtility.HtmlDecode(title.InnerText.Trim());
			}
		}

		internal Uri Resolve(string sHref)
		{
			return new Uri(Url, WebUtility.HtmlDecode(sHref));
		}

		IEnumerable<HtmlNode> Nodes(string sTag)
		{
			return html.DocumentNode.Descendants().Where(n => n.NodeType == HtmlNodeType.Element && (sTag == null || n.Name == sTag));
		}

		internal HTMLElementClass Wrap(HtmlNode node)
		{
			if (node == null || node.NodeType != HtmlNodeType.Element)
			{
				return null;
			}
			HTMLElementClass element;
			if (!elements.TryGetValue(node, out element))
			{
				element = node.Name == "form" ? new HTMLFormElementClass(this, node) : new HTMLElementClass(this, node);
				elements[node] = element;
			}
			return element;
		}

		public IHTMLElementCollection all { get { return new HTMLElementCollection(Nodes(null).Select(Wrap)); } }

		public IHTMLElement body { get { return Wrap(Nodes("body").FirstOrDefault() ?? Nodes(null).FirstOrDefault()); } }

		public IHTMLElement activeElement { get { return active ?? body; } }

		public FramesCollection frames { get { return new FramesCollection(frameWindows); } }

		/// <summary>
		/// This gives null, unlike IE, where Script is the window's scripting object.
		/// </summary>
		public object Script { get { return null; } }

		public IHTMLElement getElementById(string v)
		{
			return Wrap(Nodes(null).FirstOrDefault(n => n.Id == v));
		}

		public IHTMLElementCollection getElementsByTagName(string v)
		{
			return new HTMLElementCollection(Nodes(v.ToLowerInvariant()).Select(Wrap));
		}

		public bool execCommand(string cmdID, bool showUI, object value)
		{
			if (cmdID == "Refresh")
			{
				window.Navigate(Url, "GET", null, false);
				return true;
			}
			return false;
		}

		// with a URL, opens it in a new IE window and returns that window
		public object open(string url, object name, object features, object replace)
		{
			InternetExplorer ie = new InternetExplorer();
			ie.window.Navigate(Resolve(url), "GET", null, true);
			return ie;
		}

		/// <summary>
		/// This is a bare object, not an IHTMLEventObj as in IE.
		/// </summary>
		public object CreateEventObject(ref object pvarEventObject)
		{
			return new object();
		}

		/// <summary>
		/// No handler runs and the result is always true, whereas IE dispatches the event to the
		/// element's handlers.
		/// </summary>
		public bool FireEvent(string bstrEventName, ref object pvarEventObject)
		{
			return true;
		}
	}

	// a snapshot of elements in document order
	public class HTMLElementCollection : IHTMLElementCollection
	{
		readonly List<HTMLElementClass> elements;

		internal HTMLElementCollection(IEnumerable<HTMLElementClass> elementsIn)
		{
			elements = elementsIn.ToList();
		}

		public int length { get { return elements.Count; } }

		// the elements whose id or name is name; index picks one
		public object item(object name, object index)
		{
			// The name must be a string here. IE also takes a number as a position, and with
			// several matches and no index it returns a collection instead of the first one.
			List<HTMLElementClass> named = elements.Where(e => e.id == (string)name || e.node.GetAttributeValue("name", null) == (string)name).ToList();
			int i = index == null ? 0 : Convert.ToInt32(index);
			return i >= 0 && i < named.Count ? named[i] : null;
		}

		public IEnumerator GetEnumerator()
		{
			return elements.GetEnumerator();
		}
	}

	public class HTMLElementClass : IHTMLElement, HTMLInputElement, HTMLSelectElement, HTMLFormElement
	{
		internal readonly HTMLDocumentClass doc;
		internal readonly HtmlNode node;

		internal HTMLElementClass(HTMLDocumentClass docIn, HtmlNode nodeIn)
		{
			doc = docIn;
			node = nodeIn;
		}

		public string tagName { get { return node.Name.ToUpperInvariant(); } }
		public string id { get { return node.Id; } }
		public string outerHTML { get { return node.OuterHtml; } }
		public string innerHTML { get { return node.InnerHtml; } }
		public IHTMLElement parentElement { get { return doc.Wrap(node.ParentNode); } }
		public object document { get { return doc; } }

		public string innerText
		{
			get { return WebUtility.HtmlDecode(node.InnerText); }
			set
			{
				node.RemoveAllChildren();
				node.AppendChild(node.OwnerDocument.CreateTextNode(WebUtility.HtmlEncode(value)));
			}
		}

		public string outerText
		{
			get { return innerText; }
			set
			{
				HtmlNode parent = node.ParentNode;
				parent.ReplaceChild(node.OwnerDocument.CreateTextNode(WebUtility.HtmlEncode(value)), node);
				if (parent.Name == "select" && parent.Attributes["multiple"] == null)
				{
					SelectFirstOptionIfNone(parent);
				}
			}
		}

		internal static void SelectFirstOptionIfNone(HtmlNode select)
		{
			List<HtmlNode> options = select.Descendants("option").ToList();
			if (options.Count > 0 && !options.Any(o => o.Attributes["selected"] != null))
			{
				options[0].SetAttributeValue("selected", "selected");
			}
		}

		string Type { get { return node.GetAttributeValue("type", "").ToLowerInvariant(); } }

		public string value
		{
			get
			{
				if (node.Name == "select")
				{
					HtmlNode option = node.Descendants("option").FirstOrDefault(o => o.Attributes["selected"] != null);
					return option == null ? "" : WebUtility.HtmlDecode(option.GetAttributeValue("value", option.InnerText));
				}
				return node.Name == "textarea" ? innerText : WebUtility.HtmlDecode(node.GetAttributeValue("value", ""));
			}
			set
			{
				if (node.Name == "textarea")
				{
					innerText = value;
				}
				else
				{
					node.SetAttributeValue("value", WebUtility.HtmlEncode(value));
				}
			}
		}

		public IHTMLFormElement form
		{
			get { return (IHTMLFormElement)doc.Wrap(node.AncestorsAndSelf("form").FirstOrDefault()); }
		}

		/// <summary>
		/// Only the active element changes here, and no focus or blur events fire as they do in IE.
		/// </summary>
		public void focus()
		{
			doc.active = this;
		}

		public void setActive()
		{
			doc.active = this;
		}

		// IE keeps id, name and type
		public void clearAttributes()
		{
			foreach (HtmlAttribute attribute in node.Attributes.ToList())
			{
				if (attribute.Name != "id" && attribute.Name != "name" && attribute.Name != "type")
				{
					node.Attributes.Remove(attribute);
				}
			}
		}

		public void click()
		{
			doc.active = this;
			HtmlNode link = node.AncestorsAndSelf("a").FirstOrDefault(a => a.Attributes["href"] != null);
			if (link != null)
			{
				string sHref = link.GetAttributeValue("href", "");
				if (!sHref.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
				{
					doc.window.NavigateTarget(link.GetAttributeValue("target", ""), doc.Resolve(sHref), "GET", null);
				}
			}
			else if ((node.Name == "input" && (Type == "submit" || Type == "image")) || (node.Name == "button" && (Type == "" || Type == "submit")))
			{
				HTMLElementClass owner = (HTMLElementClass)form;
				if (owner != null)
				{
					owner.Submit(this);
				}
			}
			else if (node.Name == "input" && (Type == "checkbox" || Type == "radio"))
			{
				if (Type == "checkbox" && node.Attributes["checked"] != null)
				{
					node.Attributes.Remove("checked");
				}
				else
				{
					node.SetAttributeValue("checked", "checked");
				}
			}
		}

		public void submit()
		{
			HTMLElementClass owner = (HTMLElementClass)form;
			if (owner != null)
			{
				owner.Submit(null);
			}
		}

		// sends the form's fields to its action, with the control that submitted it
		void Submit(HTMLElementClass submitter)
		{
			List<string> fields = new List<string>();
			foreach (HtmlNode control in node.Descendants().Where(n => n.NodeType == HtmlNodeType.Element && n.Attributes["name"] != null && n.Attributes["disabled"] == null))
			{
				HTMLElementClass element = doc.Wrap(control);
				string sType = element.Type;
				bool bSends = control.Name == "select" || control.Name == "textarea"
					|| (control.Name == "input" && (sType == "checkbox" || sType == "radio") && control.Attributes["checked"] != null)
					|| (control.Name == "input" && sType != "checkbox" && sType != "radio" && sType != "submit" && sType != "image" && sType != "button" && sType != "reset" && sType != "file")
					|| element == submitter;
				if (bSends)
				{
					string sValue = element.value;
					if (control.Name == "input" && (sType == "checkbox" || sType == "radio") && control.Attributes["value"] == null)
					{
						sValue = "on";
					}
					fields.Add(Uri.EscapeDataString(WebUtility.HtmlDecode(control.GetAttributeValue("name", ""))) + "=" + Uri.EscapeDataString(sValue));
				}
			}
			string sData = string.Join("&", fields);
			string sAction = node.GetAttributeValue("action", "");
			Uri action = sAction == "" ? doc.Url : doc.Resolve(sAction);
			string sTarget = node.GetAttributeValue("target", "");
			if (node.GetAttributeValue("method", "get").Equals("post", StringComparison.OrdinalIgnoreCase))
			{
				doc.window.NavigateTarget(sTarget, action, "POST", sData);
			}
			else
			{
				UriBuilder get = new UriBuilder(action);
				get.Query = sData;
				doc.window.NavigateTarget(sTarget, get.Uri, "GET", null);
			}
		}
	}

	// a FORM element: the only element that is one
	public class HTMLFormElementClass : HTMLElementClass
	{
		internal HTMLFormElementClass(HTMLDocumentClass docIn, HtmlNode nodeIn) : base(docIn, nodeIn)
		{
		}
	}
}
