// Stands in for the DSA application server that the client talks to. It answers the envelope
// protocol of the FISCA.DSAClient stand-in (POST of <Envelope><Header>..</Header><Body>..</Body></Envelope>),
// keeps its data in a plain XML file (DSAServer.xml) and saves changes back to it, serves GET of
// static files from a folder, and takes proxy-style requests for the hosts the client has built in.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace DSAServer
{
    /// <summary>Marks a method Server.X(Call) -> XElement as the handler of a service.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ServiceAttribute : Attribute
    {
        /// <param name="contract">The contract the service belongs to; "*" for every contract.</param>
        public ServiceAttribute(string name, string contract) { Name = name; Contract = contract; }

        public string Name { get; private set; }
        public string Contract { get; private set; }
    }

    /// <summary>A refused call: answered with this status code and message.</summary>
    public class ServiceException : Exception
    {
        public ServiceException(string code, string message) : base(message) { Code = code; }

        public string Code { get; private set; }
    }

    /// <summary>One service call: who sent it, under which contract, and the request body's element.</summary>
    public class Call
    {
        public string Contract;
        /// <summary>The signed-in user's element in the data, or null for a guest (empty account).</summary>
        public XElement User;
        public string UserName;
        /// <summary>The body's element, or null when the body is empty.</summary>
        public XElement Request;
    }

    public partial class Server
    {
        // Status codes of refused calls.
        public const string BadLogin = "501", NoRight = "502", NoService = "503", RuleBroken = "504", Failed = "500";

        /// <summary>Hosts answered as this server: itself, and the client's built-in hosts reached through it as a proxy.</summary>
        private static readonly string[] ServedHosts = { "127.0.0.1", "localhost", "service.example", "dsns.nameservice.example", "dsns1.nameservice.example", "update.example" };

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, KeyValuePair<string, Func<Call, XElement>>> _services = new Dictionary<string, KeyValuePair<string, Func<Call, XElement>>>();
        private readonly Dictionary<string, string> _sessions = new Dictionary<string, string>();
        private readonly object _lock = new object();
        private int _logId;

        public Server(int port, string dataFile, string staticRoot)
        {
            Port = port;
            DataFile = Path.GetFullPath(dataFile);
            StaticRoot = Path.GetFullPath(staticRoot).TrimEnd(Path.DirectorySeparatorChar);
            Data = XElement.Load(DataFile);

            // The service table: every method marked [Service] in any part of this partial class.
            // To add services, add a file `partial class Server` with methods
            //   [Service("Name.Of.Service", "contract")] XElement Foo(Call call) { ... }
            // that return the response body's element and throw ServiceException to refuse.
            foreach (MethodInfo method in typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                foreach (ServiceAttribute service in method.GetCustomAttributes(typeof(ServiceAttribute), false))
                    _services.Add(service.Name, new KeyValuePair<string, Func<Call, XElement>>(service.Contract,
                        (Func<Call, XElement>)Delegate.CreateDelegate(typeof(Func<Call, XElement>), this, method)));
        }

        public int Port { get; private set; }
        public string DataFile { get; private set; }
        public string StaticRoot { get; private set; }
        /// <summary>The whole data file; handlers change it under the call lock, then Save().</summary>
        public XElement Data { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        /// <summary>One line per request when set.</summary>
        public TextWriter Log { get; set; }

        public void Start()
        {
            // Mono's listener takes proxy-style requests (absolute URL of another host) only on a
            // wildcard prefix, which binds every interface: requests from other machines are refused below.
            _listener.Prefixes.Add("http://*:" + Port + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop() { _listener.Close(); }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = _listener.GetContext(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(delegate { Handle(context); });
            }
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            try
            {
                if (!IPAddress.IsLoopback(request.RemoteEndPoint.Address))
                    Answer(context, 403, "text/plain", new byte[0]);
                else if (!ServedHosts.Contains(request.Url.Host, StringComparer.OrdinalIgnoreCase))
                    Answer(context, 502, "text/plain", Encoding.UTF8.GetBytes("Host not served here: " + request.Url.Host));
                else if (request.HttpMethod == "POST")
                {
                    byte[] body;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        request.InputStream.CopyTo(ms);
                        body = ms.ToArray();
                    }
                    Answer(context, 200, "text/xml; charset=utf-8", Dispatch(body, request.Url.ToString()));
                }
                else if (request.HttpMethod == "GET")
                    ServeFile(context);
                else
                    Answer(context, 405, "text/plain", new byte[0]);
            }
            catch (Exception ex)
            {
                WriteLog("{0} {1} failed: {2}", request.HttpMethod, request.Url, ex.Message);
                try { context.Response.Abort(); } catch (Exception) { }
            }
        }

        private static void Answer(HttpListenerContext context, int status, string contentType, byte[] data)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        private void ServeFile(HttpListenerContext context)
        {
            string path = Path.GetFullPath(Path.Combine(StaticRoot, Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/')));
            bool found = path.StartsWith(StaticRoot + Path.DirectorySeparatorChar) && File.Exists(path);
            WriteLog("GET {0} -> {1}", context.Request.Url, found ? "200" : "404");
            if (found)
                Answer(context, 200, "application/octet-stream", File.ReadAllBytes(path));
            else
                Answer(context, 404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
        }

        /// <summary>Runs one envelope and returns the response envelope.</summary>
        private byte[] Dispatch(byte[] data, string url)
        {
            Stopwatch watch = Stopwatch.StartNew();
            string service = null, contract = null, code = "0", message = "";
            XElement body = null;
            try
            {
                XElement envelope = XElement.Parse(Encoding.UTF8.GetString(data));
                XElement header = envelope.Element("Header");
                service = (string)header.Element("TargetService") ?? "";
                contract = (string)header.Element("TargetContract") ?? "";
                XElement requestBody = envelope.Element("Body");
                lock (_lock)
                {
                    Call call = new Call { Contract = contract, Request = requestBody == null ? null : requestBody.Elements().FirstOrDefault() };
                    SignIn(call, header.Element("SecurityToken"));
                    Authorize(call);
                    KeyValuePair<string, Func<Call, XElement>> entry;
                    if (!_services.TryGetValue(service, out entry) || (entry.Key != "*" && entry.Key != contract))
                        throw new ServiceException(NoService, string.Format("服務不存在：{0} (contract {1})", service, contract));
                    body = entry.Value(call);
                }
            }
            catch (ServiceException ex)
            {
                code = ex.Code;
                message = ex.Message;
            }
            catch (Exception ex)
            {
                code = Failed;
                message = ex.Message;
            }
            WriteLog("POST {0} {1} [{2}] -> {3} {4}", url, service, contract, code, message);
            XElement response = new XElement("Envelope",
                new XElement("Header",
                    new XElement("Status", new XElement("Code", code), new XElement("Message", message)),
                    new XElement("LogID", Interlocked.Increment(ref _logId)),
                    new XElement("ProcessTime", watch.ElapsedMilliseconds)),
                new XElement("Body", body));
            return Encoding.UTF8.GetBytes(response.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>Finds the caller from the SecurityToken: Basic (account and password; empty account = guest) or Session.</summary>
        private void SignIn(Call call, XElement token)
        {
            string type = token == null ? "Basic" : (string)token.Attribute("Type");
            if (type == "Session")
            {
                string userName;
                if (!_sessions.TryGetValue((string)token.Element("SessionID") ?? "", out userName))
                    throw new ServiceException(BadLogin, "Session 無效或已過期。");
                call.UserName = userName;
                call.User = FindUser(userName);
                if (userName != "" && call.User == null)
                    throw new ServiceException(BadLogin, "帳號已不存在：" + userName);
                return;
            }
            call.UserName = token == null ? "" : (string)token.Element("UserName") ?? "";
            if (call.UserName == "")
                return;
            call.User = FindUser(call.UserName);
            if (call.User == null || (string)call.User.Element("Field").Element("Password") != ((string)token.Element("Password") ?? ""))
                throw new ServiceException(BadLogin, "帳號或密碼錯誤。");
        }

        /// <summary>Contract "" is open to guests, SmartSchool to any user, admin to system admins, domain_admin to domain admins.</summary>
        private void Authorize(Call call)
        {
            switch (call.Contract)
            {
                case "":
                    return;
                case "SmartSchool":
                    if (call.User == null)
                        throw new ServiceException(NoRight, "請先登入。");
                    return;
                case "admin":
                    if (!IsSysAdmin(call.User))
                        throw new ServiceException(NoRight, "需要系統管理員權限。");
                    return;
                case "domain_admin":
                    if (!IsSysAdmin(call.User) && !IsDomainAdmin(call.User))
                        throw new ServiceException(NoRight, "需要 Domain 管理員權限。");
                    return;
                default:
                    throw new ServiceException(NoService, "Contract 不存在：" + call.Contract);
            }
        }

        internal XElement FindUser(string userName)
        {
            return Data.Element("Users").Elements("User").FirstOrDefault(u => string.Equals((string)u.Element("UserName"), userName, StringComparison.OrdinalIgnoreCase));
        }

        internal static bool IsSysAdmin(XElement user) { return user != null && (bool?)user.Attribute("SysAdmin") == true; }

        internal static bool IsDomainAdmin(XElement user) { return user != null && (bool?)user.Attribute("DomainAdmin") == true; }

        /// <summary>Writes the data back to the data file.</summary>
        internal void Save() { Data.Save(DataFile); }

        private void WriteLog(string format, params object[] args)
        {
            if (Log != null)
                Log.WriteLine(DateTime.Now.ToString("HH:mm:ss ") + format, args);
        }
    }
}
