// Stand-in for SharePoint's web part framework, a host program that cannot be had here: only the
// members that src/ calls, plus the host's side that the part needs (the tool pane and the cell
// connection), built on ASP.NET's own WebPart.
using System;
using System.Collections.Generic;
using System.Security;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages.Communication;

namespace Microsoft.SharePoint.WebPartPages
{
    public abstract class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public const int LimitOneConnection = 1;

        // Registered interfaces by type: the interface's name, the object that serves it and where it runs.
        internal readonly Dictionary<string, Tuple<string, object, ConnectionRunAt>> Interfaces = new Dictionary<string, Tuple<string, object, ConnectionRunAt>>();

        public new string Width
        {
            get { return base.Width.ToString(); }
            set { base.Width = Unit.Parse(value); }
        }

        public new string Height
        {
            get { return base.Height.ToString(); }
            set { base.Height = Unit.Parse(value); }
        }

        // The host asks every part for its interfaces before it renders, connected or not.
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Mono's page parser keeps a hidden Width or Height of the markup as an attribute.
            if (Attributes["Width"] != null) Width = Attributes["Width"];
            if (Attributes["Height"] != null) Height = Attributes["Height"];
            EnsureInterfaces();
        }

        protected override void Render(HtmlTextWriter writer)
        {
            RenderWebPart(writer);
        }

        protected virtual void RenderWebPart(HtmlTextWriter output)
        {
            RenderChildren(output);
        }

        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new ToolPart { Title = "Appearance" }, new ToolPart { Title = "Layout" } };
        }

        public virtual void EnsureInterfaces()
        {
        }

        // AllowConnect stands for the host's permission check.
        protected void RegisterInterface(string interfaceName, string interfaceType, int maxConnections, ConnectionRunAt runAtOptions, object interfaceObject, string interfaceClientReference, string menuLabel, string description)
        {
            if (!AllowConnect) throw new SecurityException("This part may not be connected.");
            Interfaces[interfaceType] = Tuple.Create(interfaceName, interfaceObject, runAtOptions);
        }

        public virtual ConnectionRunAt CanRunAt()
        {
            return ConnectionRunAt.Server;
        }

        public virtual void PartCommunicationConnect(string interfaceName, WebPart connectedPart, string connectedInterfaceName, ConnectionRunAt runAt)
        {
        }

        public virtual void PartCommunicationInit()
        {
        }

        public virtual void PartCommunicationMain()
        {
        }

        public virtual InitEventArgs GetInitEventArgs(string interfaceName)
        {
            return null;
        }
    }

    // A panel of the tool pane, shown under its Title.
    public class ToolPart : Panel, INamingContainer
    {
        public string Title
        {
            get { return GroupingText; }
            set { GroupingText = value; }
        }

        public ToolPane ParentToolPane { get; set; }

        public virtual void ApplyChanges()
        {
        }
    }

    // The host's tool pane: shows the panels of the part named by WebPartID, and Apply hands their
    // changes to it.
    public class ToolPane : CompositeControl
    {
        public string WebPartID { get; set; }

        public WebPart SelectedWebPart
        {
            get { return (WebPart)NamingContainer.FindControl(WebPartID); }
        }

        protected override void CreateChildControls()
        {
            foreach (ToolPart part in SelectedWebPart.GetToolParts())
            {
                part.ParentToolPane = this;
                Controls.Add(part);
            }
            Button apply = new Button();
            apply.Text = "Apply";
            apply.Click += delegate
            {
                foreach (Control part in Controls)
                    if (part is ToolPart) ((ToolPart)part).ApplyChanges();
            };
            Controls.Add(apply);
        }
    }

    // The host's record of a connection: joins a cell provider to a cell consumer, in SharePoint's
    // order, once both have registered their interfaces; only a connection that runs on the server
    // is joined here.
    public class CellConnection : Control
    {
        public string ProviderID { get; set; }
        public string ConsumerID { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            WebPart provider = (WebPart)NamingContainer.FindControl(ProviderID);
            WebPart consumer = (WebPart)NamingContainer.FindControl(ConsumerID);
            Tuple<string, object, ConnectionRunAt> p, c;
            if (!provider.Interfaces.TryGetValue("ICellProvider", out p) || !consumer.Interfaces.TryGetValue("ICellConsumer", out c)) return;
            if (p.Item3 != ConnectionRunAt.Server || c.Item3 != ConnectionRunAt.Server || provider.CanRunAt() != ConnectionRunAt.Server || consumer.CanRunAt() != ConnectionRunAt.Server) return;
            ICellProvider cellProvider = (ICellProvider)p.Item2;
            ICellConsumer cellConsumer = (ICellConsumer)c.Item2;
            consumer.PartCommunicationConnect(c.Item1, provider, p.Item1, ConnectionRunAt.Server);
            provider.PartCommunicationConnect(p.Item1, consumer, c.Item1, ConnectionRunAt.Server);
            cellConsumer.CellConsumerInit += cellProvider.CellConsumerInit;
            cellProvider.CellProviderInit += cellConsumer.CellProviderInit;
            cellProvider.CellReady += cellConsumer.CellReady;
            consumer.PartCommunicationInit();
            provider.PartCommunicationInit();
            provider.PartCommunicationMain();
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages.Communication
{
    public enum ConnectionRunAt { Server, Client }

    public delegate void CellConsumerInitEventHandler(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs);
    public delegate void CellProviderInitEventHandler(object sender, CellProviderInitEventArgs cellProviderInitEventArgs);
    public delegate void CellReadyEventHandler(object sender, CellReadyEventArgs cellReadyEventArgs);

    public interface ICellConsumer
    {
        event CellConsumerInitEventHandler CellConsumerInit;
        void CellProviderInit(object sender, CellProviderInitEventArgs cellProviderInitEventArgs);
        void CellReady(object sender, CellReadyEventArgs cellReadyEventArgs);
    }

    public interface ICellProvider
    {
        event CellProviderInitEventHandler CellProviderInit;
        event CellReadyEventHandler CellReady;
        void CellConsumerInit(object sender, CellConsumerInitEventArgs cellConsumerInitEventArgs);
    }

    public class InitEventArgs : EventArgs
    {
    }

    public class CellConsumerInitEventArgs : InitEventArgs
    {
        public string FieldName { get; set; }
        public string FieldDisplayName { get; set; }
    }

    public class CellProviderInitEventArgs : InitEventArgs
    {
        public string FieldName { get; set; }
        public string FieldDisplayName { get; set; }
    }

    public class CellReadyEventArgs : EventArgs
    {
        public object Cell { get; set; }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPEncode
    {
        public static string HtmlEncode(string value)
        {
            return HttpUtility.HtmlEncode(value);
        }
    }
}
