// Stand-in for the GUS BIR1 registry service (https://wyszukiwarkaregon.stat.gov.pl/wsBIR/UslugaBIRzewnPubl.svc) that
// CoreCustomerService.BIRSearchCustomer calls through WCF (WSHttpBinding: transport security, SOAP 1.2, MTOM,
// WS-Addressing). An HttpListener on https://127.0.0.1:<port>/wsBIR/UslugaBIRzewnPubl.svc (port: first argument,
// default 44380) reads the MTOM request and answers Zaloguj, DaneSzukaj (by NIP), DanePobierzPelnyRaport and Wyloguj
// from BirRegistry.xml as the real service does: a wrong key gives an empty session id, a missing or unknown session id
// in the "sid" HTTP header or an unknown NIP/REGON gives an empty result. Under Mono the certificate is BirRegistry.pfx
// beside this assembly (made by .ci/run), else Mono's ~/.config/.mono/httplistener/<port>.cer and <port>.pvk; under
// .NET Framework, the one bound to the port (netsh http add sslcert). Mono's WCF ServiceHost is not used: it
// rejects what Mono's WCF client sends (two Content-Type headers, "MIME content type header is invalid").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;

namespace BirRegistry
{
    public static class Program
    {
        private const string Boundary = "uuid:6b3c1e0a-bir+id=1";
        private static readonly XNamespace S = "http://www.w3.org/2003/05/soap-envelope";
        private static readonly XNamespace A = "http://www.w3.org/2005/08/addressing";
        private static readonly XNamespace B = "http://CIS/BIR/PUBL/2014/07";
        private static readonly XNamespace D = "http://CIS/BIR/PUBL/2014/07/DataContract";
        private static readonly HashSet<string> Sessions = new HashSet<string>();
        private static XElement _data;

        public static void Main(string[] args)
        {
            var listener = Start(args.Length > 0 ? int.Parse(args[0]) : 44380);
            Console.WriteLine("BIR: {0}wsBIR/UslugaBIRzewnPubl.svc (Enter kończy)", listener.Prefixes.First());
            Console.ReadLine();
            listener.Stop();
        }

        /// <summary>Uruchamia usługę na 127.0.0.1:port; zatrzymanie: Stop() na zwróconym obiekcie.</summary>
        public static HttpListener Start(int port)
        {
            _data = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BirRegistry.xml"));
            var pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BirRegistry.pfx");
            var mono = Type.GetType("Mono.Security.Interface.MonoTlsProviderFactory, Mono.Security, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756");
            var listener = mono != null && File.Exists(pfx)
                ? (HttpListener)mono.GetMethod("CreateHttpListener").Invoke(null, new object[] { new X509Certificate2(pfx, ""), null, null })
                : new HttpListener();
            listener.Prefixes.Add(string.Format("https://127.0.0.1:{0}/", port));
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    try { Handle(context); }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e);
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static void Handle(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != "/wsBIR/UslugaBIRzewnPubl.svc")
            {
                context.Response.StatusCode = 404;
                context.Response.Close();
                return;
            }
            // MTOM: the envelope is the first MIME part (Mono's client also writes the MIME headers into the body)
            var text = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            var boundary = Regex.Match(context.Request.ContentType + text, "boundary=\"?([^\";\r\n]+)").Groups[1].Value;
            if (boundary != "")
            {
                var start = text.IndexOf("\r\n\r\n", text.IndexOf("--" + boundary + "\r\n")) + 4;
                text = text.Substring(start, text.IndexOf("\r\n--" + boundary, start) - start);
            }
            var envelope = XElement.Parse(text);
            var action = (string)envelope.Element(S + "Header").Element(A + "Action");
            var operation = action.Substring(action.LastIndexOf('/') + 1);
            var request = envelope.Element(S + "Body").Element(B + operation);
            var loggedIn = Sessions.Contains(context.Request.Headers["sid"] ?? "");

            string result;
            switch (operation)
            {
                case "Zaloguj":
                    result = (string)request.Element(B + "pKluczUzytkownika") == (string)_data.Attribute("klucz")
                        ? NewSession() : "";
                    break;
                case "Wyloguj":
                    result = Sessions.Remove((string)request.Element(B + "pIdentyfikatorSesji")) ? "true" : "false";
                    break;
                case "DaneSzukaj":
                    var nip = (string)request.Element(B + "pParametryWyszukiwania").Element(D + "Nip");
                    result = Rows(_data.Elements("podmiot")
                        .Where(x => loggedIn && (string)x.Attribute("nip") == nip)
                        .Select(x => x.Element("szukaj")));
                    break;
                case "DanePobierzPelnyRaport":
                    var regon = (string)request.Element(B + "pRegon");
                    var report = (string)request.Element(B + "pNazwaRaportu");
                    result = Rows(_data.Elements("podmiot")
                        .Where(x => loggedIn && (string)x.Element("szukaj").Element("Regon") == regon)
                        .Elements("raport").Where(x => (string)x.Attribute("nazwa") == report));
                    break;
                default:
                    throw new NotSupportedException(action);
            }

            var reply = new XElement(S + "Envelope",
                new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "a", A),
                new XElement(S + "Header",
                    new XElement(A + "Action", new XAttribute(S + "mustUnderstand", 1), action + "Response"),
                    new XElement(A + "RelatesTo", (string)envelope.Element(S + "Header").Element(A + "MessageID"))),
                new XElement(S + "Body",
                    new XElement(B + (operation + "Response"), new XElement(B + (operation + "Result"), result))));
            var bytes = Encoding.UTF8.GetBytes("--" + Boundary + "\r\nContent-ID: <http://tempuri.org/0>\r\n"
                + "Content-Transfer-Encoding: 8bit\r\nContent-Type: application/xop+xml;charset=utf-8;type=\"application/soap+xml\"\r\n\r\n"
                + reply.ToString(SaveOptions.DisableFormatting) + "\r\n--" + Boundary + "--\r\n");
            context.Response.ContentType = "multipart/related; type=\"application/xop+xml\";start=\"<http://tempuri.org/0>\";boundary=\""
                + Boundary + "\";start-info=\"application/soap+xml\"";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static string NewSession()
        {
            var sid = Guid.NewGuid().ToString("N").Substring(0, 20);
            Sessions.Add(sid);
            return sid;
        }

        // BIR result: <root><dane>...</dane></root>, or an empty string when nothing is found
        private static string Rows(IEnumerable<XElement> rows)
        {
            var root = new XElement("root", rows.Select(x => new XElement("dane", x.Elements())));
            return root.HasElements ? root.ToString(SaveOptions.DisableFormatting) : "";
        }
    }
}
