// The example's host, which serves this folder's web part page on 127.0.0.1 through
// ASP.NET's own hosting (Debian's xsp4 does not start on this Mono), and the cell provider that the
// page connects to its MediaWebPart.
using System;
using System.IO;
using System.Net;
using System.Web;
using System.Web.Hosting;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace Example
{
    /// <summary>
    /// Created inside the ASP.NET application domain by ApplicationHost.CreateApplicationHost. Main
    /// calls it across that domain boundary through a proxy, which is why it derives from
    /// MarshalByRefObject.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// Runs one request through ASP.NET and returns what the page wrote to the StringWriter.
        /// Only the response text comes back, not its status or headers.
        /// </summary>
        public string Process(string verb, string page, string query, string contentType, byte[] body)
        {
            StringWriter writer = new StringWriter();
            HttpRuntime.ProcessRequest(new Request(verb, page, query, contentType, body, writer));
            return writer.ToString();
        }

        /// <summary>
        /// A null lease never expires, so the proxy Main holds keeps working however long the loop
        /// waits between requests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// SimpleWorkerRequest on its own reports every request as a GET with no body. These overrides
    /// supply the verb, body and Content-Type, so a form post reaches the page as a postback.
    /// </summary>
    class Request : SimpleWorkerRequest
    {
        readonly string verb, contentType;
        readonly byte[] body;

        public Request(string verb, string page, string query, string contentType, byte[] body, TextWriter output)
            : base(page, query, output)
        {
            this.verb = verb;
            this.contentType = contentType;
            this.body = body;
        }

        public override string GetHttpVerbName() { return verb; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        /// <summary>
        /// The whole body is handed over at once, so the runtime never tries to read more of it.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }

        public override string GetKnownRequestHeader(int index)
        {
            // ASP.NET needs these two headers to parse a form body; for example, a 120-byte post
            // reports a Content-Length of "120".
            if (index == HeaderContentType) return contentType;
            if (index == HeaderContentLength) return body.Length.ToString();
            return base.GetKnownRequestHeader(index);
        }
    }

    // Sends the address typed in its box as the cell.
    public class TextCellProvider : WebPart, ICellProvider
    {
        readonly TextBox text = new TextBox();

        public event CellProviderInitEventHandler CellProviderInit;
        public event CellReadyEventHandler CellReady;

        protected override void CreateChildControls()
        {
            // The Send button has no handler; clicking it only posts the page back, and the posted
            // text then goes out in PartCommunicationMain.
            Controls.Add(text);
            Button send = new Button();
            send.Text = "Send";
            Controls.Add(send);
        }

        public override void EnsureInterfaces()
        {
            // CellConnection looks the part up under the type string "ICellProvider", so the two
            // must match. RegisterInterface throws when AllowConnect is false.
            RegisterInterface("MyCellProviderInterface", "ICellProvider", LimitOneConnection, ConnectionRunAt.Server, this, "", "Provide Cell To", "Provides the typed address.");
        }

        public void CellConsumerInit(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs)
        {
        }

        public override void PartCommunicationInit()
        {
            // The events are null unless a connection has subscribed a consumer.
            if (CellProviderInit != null)
                CellProviderInit(this, new CellProviderInitEventArgs { FieldName = "MediaURL", FieldDisplayName = "Media URL" });
        }

        public override void PartCommunicationMain()
        {
            // Creating the child controls first makes sure the text box exists and holds its
            // posted value; on a plain GET it is empty.
            EnsureChildControls();
            if (CellReady != null) CellReady(this, new CellReadyEventArgs { Cell = text.Text });
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            // BaseDirectory ends in a slash, so it is trimmed before taking the parent; for
            // example, "/srv/example/bin/" becomes "/srv/example".
            string site = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/'));
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + (args.Length > 0 ? args[0] : "8080") + "/");
            listener.Start();
            Console.WriteLine("Serving " + site + " on " + string.Join(" ", listener.Prefixes));
            // Requests are served one at a time, and the loop never ends.
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                HttpListenerRequest request = context.Request;
                MemoryStream body = new MemoryStream();
                // The body is buffered so it can cross to the ASP.NET domain as a byte array.
                request.InputStream.CopyTo(body);
                string page = request.Url.AbsolutePath.TrimStart('/');
                // "/" gives an empty path, so it serves Default.aspx; the query loses its leading
                // "?".
                string html = host.Process(request.HttpMethod, page == "" ? "Default.aspx" : page, request.Url.Query.TrimStart('?'), request.ContentType, body.ToArray());
                // Disposing the writer closes the output stream, which ends the response.
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                    writer.Write(html);
            }
        }
    }
}
