// Stands in for SocksSSLConnector.dll (SocksSSLConnector.SocksConnector), the native wrapper the
// product downloads files with through a SOCKS proxy. It speaks SOCKS5 (no authentication) to
// the proxy named by ProxyName("socks=host:port"), sends one HTTP/1.1 request to the server
// through it (TLS for https urls), reads the status and headers, and writes the body to LocalPath,
// from the AddRange offset on. SubjectInfo is the subject of the server's certificate, empty without
// TLS. Only the members the product calls are here.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace SocksSSLConnector
{
	public class SocksConnector
	{
		public string url = null;
		public string responseHeaders = string.Empty;
		public long ContentLength = -1;
		public string SubjectInfo = string.Empty;

		private uint range = 0;
		private bool allowAutoRedirect = true;
		private string localPath = null;
		private string method = "GET";
		private string proxyHost = null;
		private int proxyPort = 1080;
		private string serverName = null;
		private string objectName = "/";
		private int blockSize = 4096;
		private string request = null;
		private StringBuilder requestHeaders = new StringBuilder();

		private TcpClient client = null;
		private Stream stream = null;
		private int status = 0;
		private long progress = 0;
		private volatile bool cancel = false;
		private string error = string.Empty;
		private int errorCode = 0;

		public void AddRange(uint from) { range = from; }
		public void AllowAutoRedirect(bool allow) { allowAutoRedirect = allow; }
		public void LocalPath(string path) { localPath = path; }
		public void Method(string name) { if (name != null) method = name; }
		public void ServerName(string name) { serverName = name; }
		public void ObjectName(string name) { objectName = name; }
		public void BlockSize(int size) { if (size > 0) blockSize = size; }
		public void Certificates(string[] accepted) { }
		public void Request(string content) { request = content; }

		/// <summary>"socks=host:port"</summary>
		public void ProxyName(string name)
		{
			string value = name.StartsWith("socks=") ? name.Substring(6) : name;
			int colon = value.LastIndexOf(':');
			if (colon > 0)
			{
				proxyHost = value.Substring(0, colon);
				proxyPort = int.Parse(value.Substring(colon + 1));
			}
			else
				proxyHost = value;
		}

		public void AddRequestHeaders(string headers)
		{
			foreach (string line in headers.Split('\r', '\n'))
				if (line.Trim().Length > 0)
					requestHeaders.Append(line.Trim()).Append("\r\n");
		}

		/// <summary>Opens the tunnel to the server through the SOCKS proxy</summary>
		public void SocksWebConnect()
		{
			try
			{
				Uri uri = new Uri(url);
				if (serverName == null)
					serverName = uri.Host;
				client = new TcpClient(proxyHost, proxyPort);
				NetworkStream net = client.GetStream();
				net.Write(new byte[] { 5, 1, 0 }, 0, 3);
				byte[] answer = ReadExactly(net, 2);
				if (answer[0] != 5 || answer[1] != 0)
					throw Fail(1, "The SOCKS proxy refused the connection without authentication");

				byte[] host = Encoding.ASCII.GetBytes(serverName);
				byte[] connect = new byte[7 + host.Length];
				connect[0] = 5; connect[1] = 1; connect[2] = 0; connect[3] = 3;
				connect[4] = (byte)host.Length;
				Array.Copy(host, 0, connect, 5, host.Length);
				connect[5 + host.Length] = (byte)(uri.Port >> 8);
				connect[6 + host.Length] = (byte)(uri.Port & 0xff);
				net.Write(connect, 0, connect.Length);
				byte[] reply = ReadExactly(net, 4);
				if (reply[1] != 0)
					throw Fail(reply[1], "The SOCKS proxy could not reach " + serverName + ":" + uri.Port);
				int addressLength = reply[3] == 1 ? 4 : reply[3] == 4 ? 16 : ReadExactly(net, 1)[0];
				ReadExactly(net, addressLength + 2);

				stream = net;
				if (uri.Scheme == Uri.UriSchemeHttps)
				{
					// The caller checks SubjectInfo against its accepted certificates
					SslStream ssl = new SslStream(net, false, delegate { return true; });
					ssl.AuthenticateAsClient(serverName);
					SubjectInfo = ssl.RemoteCertificate.Subject;
					stream = ssl;
				}
				else
					SubjectInfo = string.Empty;
			}
			catch (Exception e)
			{
				if (errorCode == 0)
					Fail(100, e.Message);
				throw;
			}
		}

		/// <summary>Sends the request and reads the response status and headers</summary>
		public bool SocksWebRequest()
		{
			StringBuilder head = new StringBuilder();
			head.Append(method).Append(' ').Append(objectName).Append(" HTTP/1.1\r\n");
			head.Append("Host: ").Append(serverName).Append("\r\n");
			if (range > 0)
				head.Append("Range: bytes=").Append(range).Append("-\r\n");
			head.Append(requestHeaders.ToString());
			byte[] body = request == null ? new byte[0] : Encoding.UTF8.GetBytes(request);
			if (request != null)
				head.Append("Content-Length: ").Append(body.Length).Append("\r\n");
			head.Append("Connection: close\r\n\r\n");
			byte[] bytes = Encoding.ASCII.GetBytes(head.ToString());
			stream.Write(bytes, 0, bytes.Length);
			stream.Write(body, 0, body.Length);
			stream.Flush();

			string statusLine = ReadLine();
			string[] parts = statusLine.Split(' ');
			if (parts.Length < 2 || !int.TryParse(parts[1], out status))
			{
				Fail(3, "Invalid response: " + statusLine);
				return false;
			}
			StringBuilder headers = new StringBuilder();
			ContentLength = -1;
			string location = null;
			for (string line = ReadLine(); line.Length > 0; line = ReadLine())
			{
				headers.Append(line).Append('\n');
				int colon = line.IndexOf(':');
				if (colon <= 0)
					continue;
				string name = line.Substring(0, colon).Trim();
				string value = line.Substring(colon + 1).Trim();
				if (string.Compare(name, "Content-Length", true) == 0)
					ContentLength = long.Parse(value);
				else if (string.Compare(name, "Location", true) == 0)
					location = value;
			}
			responseHeaders = headers.ToString();

			if (allowAutoRedirect && location != null && status >= 300 && status < 400)
			{
				CloseInternetHandles();
				Uri target = new Uri(new Uri(url), location);
				url = target.AbsoluteUri;
				serverName = target.Host;
				objectName = target.PathAndQuery;
				SocksWebConnect();
				return SocksWebRequest();
			}
			return true;
		}

		/// <summary>Writes the response body to LocalPath</summary>
		public void SocksWebResponse()
		{
			if (string.Compare(method, "HEAD", true) == 0 || localPath == null || localPath.Length == 0)
			{
				CloseInternetHandles();
				return;
			}
			FileStream file = null;
			try
			{
				if (range > 0 && status == 206 && File.Exists(localPath))
				{
					file = new FileStream(localPath, FileMode.Open, FileAccess.Write);
					file.Seek(range, SeekOrigin.Begin);
				}
				else
					file = new FileStream(localPath, FileMode.Create, FileAccess.Write);
				byte[] buffer = new byte[blockSize];
				long remaining = ContentLength;
				while (!cancel && remaining != 0)
				{
					int toRead = remaining > 0 && remaining < blockSize ? (int)remaining : blockSize;
					int read = stream.Read(buffer, 0, toRead);
					if (read <= 0)
						break;
					file.Write(buffer, 0, read);
					progress += read;
					if (remaining > 0)
						remaining -= read;
				}
			}
			finally
			{
				if (file != null)
					file.Close();
				CloseInternetHandles();
			}
		}

		public string ResponseStatus()
		{
			return status.ToString();
		}

		public void CloseInternetHandles()
		{
			if (stream != null)
				stream.Close();
			if (client != null)
				client.Close();
			stream = null;
			client = null;
		}

		public void Cancel()
		{
			cancel = true;
			try
			{
				CloseInternetHandles();
			}
			catch (Exception)
			{
			}
		}

		public long Progress()
		{
			return progress;
		}

		public string GetError()
		{
			return error;
		}

		public int GetErorCode()
		{
			return errorCode;
		}

		private IOException Fail(int code, string message)
		{
			errorCode = code;
			error = message;
			return new IOException(message);
		}

		private string ReadLine()
		{
			StringBuilder line = new StringBuilder();
			int b;
			while ((b = stream.ReadByte()) >= 0 && b != '\n')
				if (b != '\r')
					line.Append((char)b);
			return line.ToString();
		}

		private static byte[] ReadExactly(Stream s, int count)
		{
			byte[] buffer = new byte[count];
			int offset = 0;
			while (offset < count)
			{
				int read = s.Read(buffer, offset, count - offset);
				if (read <= 0)
					throw new IOException("The SOCKS proxy closed the connection");
				offset += read;
			}
			return buffer;
		}
	}
}
