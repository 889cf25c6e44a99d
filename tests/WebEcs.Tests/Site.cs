using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

// A small website on 127.0.0.1 for the tests: pages by path, files under /files/, a Basic-auth file under
// /secure/, and a record of every request with its body.
public class Site : IDisposable
{
	readonly HttpListener listener = new HttpListener();
	readonly Dictionary<string, KeyValuePair<int, string>> pages = new Dictionary<string, KeyValuePair<int, string>>();
	public readonly List<string> Received = new List<string>();
	public readonly string Url;

	public Site()
	{
		// Port 0 asks the system for a free loopback port. The probe is then stopped so the
		// HttpListener can bind to that same port.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		Url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	public Site Page(string path, string html, int status = 200)
	{
		lock (pages) pages[path] = new KeyValuePair<int, string>(status, html);
		return this;
	}

	// the requests whose line starts with the text, e.g. "POST /done"
	public List<string> Requests(string start)
	{
		// Entries have the form "METHOD pathAndQuery body", so a request with an empty body still
		// ends in a space.
		lock (Received) return Received.FindAll(r => r.StartsWith(start));
	}

	void Serve()
	{
		while (listener.IsListening)
		{
			HttpListenerContext context;
			// After Dispose closes the listener, GetContext throws and the serving thread ends.
			try { context = listener.GetContext(); } catch { return; }
			HttpListenerRequest request = context.Request;
			HttpListenerResponse response = context.Response;
			// The body is read in full before the request is recorded, so tests can check posted
			// fields.
			string body = new StreamReader(request.InputStream).ReadToEnd();
			string path = request.Url.AbsolutePath;
			lock (Received) Received.Add(request.HttpMethod + " " + request.Url.PathAndQuery + " " + body);

			KeyValuePair<int, string> page;
			bool known;
			lock (pages) known = pages.TryGetValue(path, out page);
			string text;
			// Registered pages take priority, so a page registered under /files/ replaces the
			// generated file content.
			if (known)
			{
				response.StatusCode = page.Key;
				response.ContentType = "text/html";
				text = page.Value;
			}
			else if (path.StartsWith("/redirect/"))
			{
				// For example, /redirect/one is sent on to Url + "one".
				response.Redirect(Url + path.Substring("/redirect/".Length));
				text = "";
			}
			else if (path.StartsWith("/secure/") && request.Headers["Authorization"] == null)
			{
				// Without credentials, a /secure/ request gets the Basic challenge. A repeat that
				// carries the header falls through to the file branch.
				response.StatusCode = 401;
				response.AddHeader("WWW-Authenticate", "Basic realm=\"ecs\"");
				text = "";
			}
			else if (path.StartsWith("/files/") || path.StartsWith("/secure/"))
			{
				response.ContentType = "application/octet-stream";
				// Concatenating a null header adds nothing, so without credentials the text is
				// "contents of /files/x " with a trailing space.
				text = "contents of " + path + " " + request.Headers["Authorization"];
			}
			else
			{
				response.StatusCode = 404;
				response.ContentType = "text/html";
				text = "<html><body>Not found</body></html>";
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
			response.Close();
		}
	}

	public void Dispose()
	{
		listener.Close();
	}
}

// A fresh current directory for the agent's c:\norrimex\ecs\ files, removed afterwards
public class Workspace : IDisposable
{
	readonly string previous = Environment.CurrentDirectory;
	public readonly string Folder = Path.Combine(Path.GetTempPath(), "webecs-" + Guid.NewGuid().ToString("N"));

	public Workspace()
	{
		Directory.CreateDirectory(Folder);
		Environment.CurrentDirectory = Folder;
	}

	// a file of the folder, also while the agent still writes it
	public string Read(string name)
	{
		// FileShare.ReadWrite lets a file be opened while another process, such as the running
		// agent, still has it open for writing.
		using (FileStream file = new FileStream(Path.Combine(Folder, name), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
		{
			return new StreamReader(file).ReadToEnd();
		}
	}

	public void Dispose()
	{
		// The old directory is restored first, so the folder is no longer current when it is
		// deleted. An IOException from the deletion is ignored and leaves the folder in place.
		Environment.CurrentDirectory = previous;
		try { Directory.Delete(Folder, true); } catch (IOException) { }
	}
}
