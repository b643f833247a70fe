// Stand-in for the vendor's web server (GSystem.szBaseUrl): answers the game's product list, icon and
// content downloads, product pages, online help and registration from the data files in catalog/.
// A plain HTTP/1.1 server on 127.0.0.1 that the game reaches as its proxy (HTTP_PROXY), so request
// lines carry absolute URLs (HttpListener refuses those, hence TcpListener).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Server
{
    // One <product> of catalog/products.xml.
    public class CatalogProduct
    {
        public string ProductId;
        public string StoreId;
        public string Name;
        public string Description;
        public string Url;
        public int Cost;
        public int Date;
        public int MinVersion;
        public int Data;
    }

    public class VendorServer : IDisposable
    {
        // The host of the game's base URL; requests for any other host get 404.
        public const string Host = "vendor-site.example";

        public string CatalogDir { get; }
        public string HelpDir { get; }
        public int Port { get; private set; }
        // Print each request to stdout.
        public bool Echo { get; set; } = true;
        // Milliseconds to wait after each KB of a reply (0: none).
        public int SlowMs { get; set; }

        readonly List<string> m_log = new List<string>();
        TcpListener m_listener;
        CancellationTokenSource m_stop;

        // By default the catalog is stubs/Server/catalog and the help pages are the app's own
        // src/Assets/Help, found by walking up from the program and from the current directory.
        public VendorServer(string catalogDir = null, string helpDir = null)
        {
            string root = FindRoot();
            CatalogDir = Path.GetFullPath(catalogDir ?? Path.Combine(root ?? ".", "catalog"));
            HelpDir = Path.GetFullPath(helpDir ?? Path.Combine(root ?? ".", "..", "..", "src", "Assets", "Help"));
        }

        static string FindRoot()
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            {
                for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    if (File.Exists(Path.Combine(d.FullName, "catalog", "products.xml")))
                        return d.FullName;
                    string s = Path.Combine(d.FullName, "stubs", "Server");
                    if (File.Exists(Path.Combine(s, "catalog", "products.xml")))
                        return s;
                }
            }
            return null;
        }

        // Listens on 127.0.0.1:port (0 = a free port) and returns the bound port.
        public int Start(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            m_stop = new CancellationTokenSource();
            CancellationToken token = m_stop.Token;
            TcpListener listener = m_listener;
            Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync(token);
                    }
                    catch (Exception)
                    {
                        break;
                    }
                    _ = Task.Run(() => Serve(client));
                }
            });
            return Port;
        }

        static VendorServer s_shared;

        // One server for the whole process, started on first use, with HTTP_PROXY set to it: .NET reads
        // the proxy setting once per process, so tests in one process must share one server (clear
        // its log between tests, don't stop it).
        public static VendorServer Shared
        {
            get
            {
                lock (typeof(VendorServer))
                {
                    if (s_shared == null)
                    {
                        s_shared = new VendorServer { Echo = false };
                        s_shared.Start();
                        Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + s_shared.Port);
                    }
                    return s_shared;
                }
            }
        }

        public void Stop()
        {
            m_stop?.Cancel();
            m_listener?.Stop();
            m_listener = null;
        }

        public void Dispose()
        {
            Stop();
        }

        // "METHOD URL" of every request so far, URLs absolute as the proxy client sent them.
        public IReadOnlyList<string> Requests
        {
            get { lock (m_log) return m_log.ToArray(); }
        }

        public void ClearRequests()
        {
            lock (m_log) m_log.Clear();
        }

        // Waits until a logged request contains the text (ordinal, ignoring case).
        public bool WaitForRequest(string contains, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            lock (m_log)
            {
                while (!m_log.Any(r => r.Contains(contains, StringComparison.OrdinalIgnoreCase)))
                {
                    TimeSpan left = end - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return false;
                    Monitor.Wait(m_log, left);
                }
                return true;
            }
        }

        public IReadOnlyList<CatalogProduct> LoadCatalog()
        {
            XElement root = XDocument.Load(Path.Combine(CatalogDir, "products.xml")).Root;
            List<CatalogProduct> list = new List<CatalogProduct>();
            foreach (XElement p in root.Element("products").Elements("product"))
            {
                list.Add(new CatalogProduct
                {
                    ProductId = (string)p.Element("productId"),
                    StoreId = (string)p.Element("storeId"),
                    Name = (string)p.Element("name"),
                    Description = (string)p.Element("description"),
                    Url = (string)p.Element("url"),
                    Cost = (int?)p.Element("cost") ?? 0,
                    Date = (int?)p.Element("date") ?? 0,
                    MinVersion = (int?)p.Element("minVersion") ?? 0,
                    Data = (int?)p.Element("data") ?? 0,
                });
            }
            return list;
        }

        // The key GInAppProducts.GetKey builds: the product's data plus the char codes of its store id.
        public static uint ProductKey(int data, string storeId)
        {
            uint key = unchecked((uint)data);
            foreach (char c in storeId)
                key = unchecked(key + c);
            return key;
        }

        // Inverse of GInAppProducts.ExtractFiles: each byte is XORed with the key's low byte and the
        // key then moves on (key *= key >> 4; += 0x55 when version > 0) whatever the data, so the
        // encoding is the same operation as the decoding.
        public static byte[] Encode(byte[] data, uint key, int version)
        {
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                result[i] = (byte)(data[i] ^ (key & 0xFF));
                key = unchecked(key * (key >> 4));
                if (version > 0)
                    key = unchecked(key + 0x55);
            }
            return result;
        }

        // The product's content folder as a zip of skin-relative paths (Puzzles/cardsetlist.xml, ...).
        public byte[] ProductZip(string productId)
        {
            string dir = Path.Combine(CatalogDir, productId);
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                    {
                        ZipArchiveEntry entry = zip.CreateEntry(Path.GetRelativePath(dir, file).Replace('\\', '/'), CompressionLevel.Optimal);
                        entry.LastWriteTime = File.GetLastWriteTime(file);
                        using (Stream to = entry.Open())
                        using (FileStream from = File.OpenRead(file))
                            from.CopyTo(to);
                    }
                }
                return ms.ToArray();
            }
        }

        class Reply
        {
            public int Status;
            public string Type;
            public byte[] Body;

            public Reply(int status, string type, byte[] body)
            {
                Status = status;
                Type = type;
                Body = body;
            }

            public Reply(int status, string type, string body) : this(status, type, Encoding.UTF8.GetBytes(body))
            {
            }
        }

        static Reply NotFound()
        {
            return new Reply(404, "text/plain", "not found\n");
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    stream.ReadTimeout = 10000;
                    string head = ReadHead(stream);
                    if (head == null)
                        return;
                    string[] lines = head.Split("\r\n");
                    string[] request = lines[0].Split(' ');
                    string host = lines.Skip(1).Where(l => l.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                        .Select(l => l.Substring(5).Trim()).FirstOrDefault();
                    string method = request[0];
                    string url = request.Length == 3 ? request[1] : "";
                    if (url.StartsWith("/"))
                        url = "http://" + (host ?? Host) + url;
                    Reply reply;
                    if (request.Length != 3 || !url.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                        reply = new Reply(400, "text/plain", "bad request\n");
                    else if (method != "GET")
                        reply = new Reply(405, "text/plain", "GET only\n");
                    else
                        reply = Answer(url);
                    lock (m_log)
                    {
                        m_log.Add(method + " " + url);
                        Monitor.PulseAll(m_log);
                    }
                    if (Echo)
                        Console.WriteLine("{0} {1} -> {2}", method, url, reply.Status);
                    string reason = reply.Status switch { 200 => "OK", 400 => "Bad Request", 404 => "Not Found", 405 => "Method Not Allowed", _ => "Error" };
                    byte[] header = Encoding.ASCII.GetBytes(string.Format(
                        "HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                        reply.Status, reason, reply.Type, reply.Body.Length));
                    stream.Write(header, 0, header.Length);
                    // A test may slow the reply down (SlowMs per KB) to watch a download's progress.
                    for (int at = 0, slow = SlowMs; at < reply.Body.Length; at += 1024, Thread.Sleep(slow))
                    {
                        stream.Write(reply.Body, at, Math.Min(1024, reply.Body.Length - at));
                        stream.Flush();
                    }
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
            }
            catch (Exception e)
            {
                if (Echo)
                    Console.WriteLine("connection error: " + e.Message);
            }
        }

        // The request line and headers, up to the blank line; null if the client sent none.
        static string ReadHead(NetworkStream stream)
        {
            List<byte> bytes = new List<byte>();
            while (bytes.Count < 65536)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    return null;
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                    return Encoding.Latin1.GetString(bytes.ToArray(), 0, n - 4);
            }
            return null;
        }

        Reply Answer(string url)
        {
            string rest = url.Substring("http://".Length);
            int slash = rest.IndexOf('/');
            string host = slash < 0 ? rest : rest.Substring(0, slash);
            string pathAndQuery = slash < 0 ? "/" : rest.Substring(slash);
            int colon = host.LastIndexOf(':');
            if (colon >= 0)
                host = host.Substring(0, colon);
            if (!host.Equals(Host, StringComparison.OrdinalIgnoreCase) && host != "127.0.0.1" && host != "localhost")
                return NotFound();

            int mark = pathAndQuery.IndexOf('?');
            string path = Uri.UnescapeDataString(mark < 0 ? pathAndQuery : pathAndQuery.Substring(0, mark));
            Dictionary<string, string> query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (mark >= 0)
            {
                foreach (string pair in pathAndQuery.Substring(mark + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
                    if (!query.ContainsKey(key))
                        query[key] = Uri.UnescapeDataString(eq < 0 ? "" : pair.Substring(eq + 1));
                }
            }

            if (path.Equals("/iap/iapcmd.aspx", StringComparison.OrdinalIgnoreCase))
                return IapCommand(query);
            if (path.Equals("/appCmd.aspx", StringComparison.OrdinalIgnoreCase))
            {
                // A licence server: registration is always refused (the game ignores the answer).
                if (string.Equals(Get(query, "command"), "register", StringComparison.OrdinalIgnoreCase))
                    return new Reply(200, "text/plain", "error: registration refused\n");
                return NotFound();
            }
            if (path.StartsWith("/apps/", StringComparison.OrdinalIgnoreCase))
                return HelpPage(path);
            foreach (CatalogProduct p in LoadCatalog())
            {
                if (p.Url != null && path.Equals("/" + p.Url.TrimStart('/'), StringComparison.OrdinalIgnoreCase))
                    return DetailsPage(p, query);
            }
            return NotFound();
        }

        static string Get(Dictionary<string, string> query, string key)
        {
            return query.TryGetValue(key, out string value) ? value : null;
        }

        Reply IapCommand(Dictionary<string, string> query)
        {
            string command = Get(query, "command") ?? "";
            CatalogProduct product = LoadCatalog().FirstOrDefault(p => p.ProductId == Get(query, "productId"));
            switch (command.ToLowerInvariant())
            {
                case "getproducts":
                    // Answered whatever the market value (the game sends market=%google%).
                    return new Reply(200, "text/xml", File.ReadAllBytes(Path.Combine(CatalogDir, "products.xml")));
                case "getpromotions":
                    string promotions = Path.Combine(CatalogDir, "promotions.xml");
                    if (File.Exists(promotions))
                        return new Reply(200, "text/xml", File.ReadAllBytes(promotions));
                    return new Reply(200, "text/xml", "<root>\n <promotions>\n </promotions>\n</root>\n");
                case "downloadicon":
                    string icon = product == null ? null : Path.Combine(CatalogDir, product.ProductId + ".png");
                    if (icon == null || !File.Exists(icon))
                        return NotFound();
                    return new Reply(200, "image/png", File.ReadAllBytes(icon));
                case "downloadproductx":
                    if (product == null || !Directory.Exists(Path.Combine(CatalogDir, product.ProductId)))
                        return NotFound();
                    if (!int.TryParse(Get(query, "version"), out int version))
                        version = Math.Min(4, product.MinVersion);
                    byte[] zip = ProductZip(product.ProductId);
                    return new Reply(200, "application/octet-stream", Encode(zip, ProductKey(product.Data, product.StoreId), version));
                case "updatepurchase":
                    return new Reply(200, "text/plain", "ok\n");
            }
            return NotFound();
        }

        // /apps/<app name>/<topic>: the app's own help page of that name.
        Reply HelpPage(string path)
        {
            string[] parts = path.Split('/');
            if (parts.Length != 4 || parts[3].Length == 0 || parts[3].Contains("..") || parts[3].Contains('\\') || !Directory.Exists(HelpDir))
                return NotFound();
            string file = Directory.GetFiles(HelpDir)
                .OrderBy(f => Path.GetFileName(f) == parts[3] ? 0 : 1)
                .FirstOrDefault(f => Path.GetFileName(f).Equals(parts[3], StringComparison.OrdinalIgnoreCase));
            if (file == null)
                return NotFound();
            return new Reply(200, "text/html; charset=utf-8", File.ReadAllBytes(file));
        }

        // The product's page (opened by My Games with ?price=..&sale=yes|no); its buy link is the same
        // page with ?inapp=<productId>, which My Games turns into a purchase when it loads.
        Reply DetailsPage(CatalogProduct p, Dictionary<string, string> query)
        {
            string self = "http://" + Host + "/" + p.Url.TrimStart('/');
            string name = WebUtility.HtmlEncode(p.Name);
            StringBuilder html = new StringBuilder();
            html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\">\n");
            html.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">\n");
            html.AppendFormat("<title>{0}</title>\n</head>\n<body>\n<h1>{0}</h1>\n", name);
            string inapp = Get(query, "inapp");
            if (inapp != null)
            {
                html.AppendFormat("<p>Purchase of {0}: the store is asked.</p>\n", WebUtility.HtmlEncode(inapp));
            }
            else
            {
                string price = Get(query, "price");
                if (string.IsNullOrEmpty(price))
                    price = p.Cost == 0 ? "FREE" : "";
                html.AppendFormat("<p>{0}</p>\n", WebUtility.HtmlEncode(p.Description));
                if (price.Length > 0)
                    html.AppendFormat("<p>Price: {0}{1}</p>\n", WebUtility.HtmlEncode(price), Get(query, "sale") == "yes" ? " (On Sale)" : "");
                html.AppendFormat("<p><a href=\"{0}?inapp={1}\">{2}</a></p>\n", self, WebUtility.HtmlEncode(p.ProductId), p.Cost == 0 ? "Get It Free" : "Buy Now");
            }
            html.Append("</body>\n</html>\n");
            return new Reply(200, "text/html; charset=utf-8", html.ToString());
        }
    }
}
