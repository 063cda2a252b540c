// A stand-in for the update server (ServerBalancer.asmx) of the updater, Client_VersionUpdate.exe;
// the real server can't be had. It answers on 127.0.0.1 only and serves the newest release folder
// <dir>/releases/<version>/ (its tree mirrors the install root, e.g. Project/HTKK.exe), with each
// file's size, SHA-256 hash and RSA signatures from a key pair of its own (<dir>/server-key.xml,
// made on first start). It writes <dir>/UpdateSettings.config: the updater's settings for it
// (address and public key), to be copied beside Client_VersionUpdate.exe.
//
// Wire format (ours; both client classes are ours): GET answers 200 (the updater's connection probe).
// POST with the form fields op=<operation> and its arguments answers XML:
//   CheckVersion(clientGuiID, taxCodes)
//     -> <CheckVersionResult><ErrCode/><LatestVersion/><Files><File Name Size Hash Signature BlockSize/>...</Files>
//        (Name uses \ between folders; Signature is over "Name|Size|Hash")
//   BeginUpdate(lastestVersion, currVersion, clientGuiID, taxCodes) -> <BeginUpdateResult><UpdateReqId/><AutoUpdateSeq/>
//   GetBlock(updateReqId, version, fileName, block) -> <GetBlockResult><Data/><Signature/> (base64; signature over the data)
//   SendUpdateResult(ok, updateReqId, clientGuiID, taxCodes, currVersion, autoUpdateSeq) -> <SendUpdateResultResult/>,
//     recorded in Results and appended to <dir>/update-results.log
//
// Usage: mono UpdateServer.exe --dir DIR [--port 8099] [--block-size 65536] [--corrupt-block Project\HTKK.exe:0]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace UpdateServer
{
    public class Server
    {
        private readonly string dir;
        private readonly int port;
        private readonly HttpListener listener = new HttpListener();
        private readonly RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024);
        private int seq;

        /// <summary>Size of the blocks files are served in.</summary>
        public int BlockSize = 65536;
        /// <summary>"FILE:BLOCK" of a block whose data is altered after it is signed, or null.</summary>
        public string CorruptBlock;
        /// <summary>The results the updater sent: ok, request id, client id, tax codes, version, sequence (tab-separated).</summary>
        public readonly List<string> Results = new List<string>();

        public Server(string dir, int port)
        {
            this.dir = dir;
            this.port = port;
            Directory.CreateDirectory(dir);
            string keyFile = Path.Combine(dir, "server-key.xml");
            if (File.Exists(keyFile))
                rsa.FromXmlString(File.ReadAllText(keyFile));
            else
                File.WriteAllText(keyFile, rsa.ToXmlString(true));
            new XElement("appSettings",
                new XElement("add", new XAttribute("key", "UpdateServerUrl"), new XAttribute("value", Url)),
                new XElement("add", new XAttribute("key", "UpdatePublicKey"), new XAttribute("value", PublicKey)))
                .Save(Path.Combine(dir, "UpdateSettings.config"));
        }

        public string Url { get { return "http://127.0.0.1:" + port + "/ServerBalancer.asmx"; } }

        public string PublicKey { get { return rsa.ToXmlString(false); } }

        public void Start()
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try { Handle(listener.GetContext()); }
                    catch (HttpListenerException) { }
                    catch (ObjectDisposedException) { }
                    catch (InvalidOperationException) { }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext ctx)
        {
            XElement reply;
            try
            {
                if (ctx.Request.HttpMethod != "POST")
                    reply = new XElement("ServerBalancer", "update server stand-in");
                else
                    using (StreamReader body = new StreamReader(ctx.Request.InputStream))
                        reply = Answer(body.ReadToEnd().Split('&').Select(p => p.Split(new[] { '=' }, 2))
                            .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : ""));
            }
            catch (Exception ex)
            {
                ctx.Response.StatusCode = 500;
                reply = new XElement("Error", ex.Message);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString());
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private XElement Answer(Dictionary<string, string> q)
        {
            switch (q["op"])
            {
                case "CheckVersion":
                    string releases = Path.Combine(dir, "releases");
                    string latest = Directory.Exists(releases) ? Directory.GetDirectories(releases).Select(Path.GetFileName).OrderByDescending(v => new Version(v)).FirstOrDefault() : null;
                    if (latest == null)
                        return new XElement("CheckVersionResult", new XElement("ErrCode", 1));
                    string release = Path.Combine(releases, latest);
                    return new XElement("CheckVersionResult", new XElement("ErrCode", 0), new XElement("LatestVersion", latest),
                        new XElement("Files", Directory.GetFiles(release, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f => FileEntry(release, f))));
                case "BeginUpdate":
                    return new XElement("BeginUpdateResult", new XElement("UpdateReqId", Guid.NewGuid()), new XElement("AutoUpdateSeq", Interlocked.Increment(ref seq)));
                case "GetBlock":
                    int block = int.Parse(q["block"]);
                    byte[] data = new byte[BlockSize];
                    using (FileStream fs = File.OpenRead(Path.Combine(dir, "releases", q["version"], q["fileName"].Replace('\\', Path.DirectorySeparatorChar))))
                    {
                        fs.Seek((long)block * BlockSize, SeekOrigin.Begin);
                        Array.Resize(ref data, fs.Read(data, 0, BlockSize));
                    }
                    string signature = Convert.ToBase64String(rsa.SignData(data, "SHA256"));
                    if (CorruptBlock == q["fileName"] + ":" + block)
                        data[0] ^= 0xFF;
                    return new XElement("GetBlockResult", new XElement("Data", Convert.ToBase64String(data)), new XElement("Signature", signature));
                case "SendUpdateResult":
                    string line = string.Join("\t", q["ok"], q["updateReqId"], q["clientGuiID"], q["taxCodes"], q["currVersion"], q["autoUpdateSeq"]);
                    lock (Results)
                        Results.Add(line);
                    File.AppendAllText(Path.Combine(dir, "update-results.log"), line + Environment.NewLine);
                    return new XElement("SendUpdateResultResult", "OK");
            }
            throw new ArgumentException("unknown operation " + q["op"]);
        }

        private XElement FileEntry(string release, string path)
        {
            string name = path.Substring(release.Length + 1).Replace(Path.DirectorySeparatorChar, '\\');
            byte[] content = File.ReadAllBytes(path);
            string hash;
            using (SHA256 sha = SHA256.Create())
                hash = Convert.ToBase64String(sha.ComputeHash(content));
            string signature = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(name + "|" + content.Length + "|" + hash), "SHA256"));
            return new XElement("File", new XAttribute("Name", name), new XAttribute("Size", content.Length), new XAttribute("Hash", hash),
                new XAttribute("Signature", signature), new XAttribute("BlockSize", BlockSize));
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            Func<string, string, string> arg = (name, fallback) => Array.IndexOf(args, name) >= 0 ? args[Array.IndexOf(args, name) + 1] : fallback;
            Server server = new Server(Path.GetFullPath(arg("--dir", "update-server")), int.Parse(arg("--port", "8099")));
            server.BlockSize = int.Parse(arg("--block-size", "65536"));
            server.CorruptBlock = arg("--corrupt-block", null);
            server.Start();
            Console.WriteLine("Update server stand-in at " + server.Url + "; releases in " + Path.GetFullPath(arg("--dir", "update-server")) + "/releases/<version>/");
            Console.WriteLine("Updater settings for it: copy " + Path.Combine(Path.GetFullPath(arg("--dir", "update-server")), "UpdateSettings.config") + " beside Client_VersionUpdate.exe.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
