/*
 * A SharePoint web part that plays one media file through a Media control. It takes the file's
 * address either from its own MediaSource property or from a cell supplied by a connected provider
 * part. GetToolParts puts MediaToolPart first in the tool pane for editing its settings. For a
 * connection, EnsureInterfaces registers one server-side cell-consumer interface,
 * PartCommunicationConnect records the link, PartCommunicationInit asks the provider for a cell,
 * and CellReady stores the delivered value. OnPreRender prefers that connected value over
 * MediaSource and copies every setting into the Media control, or shows a prompt when neither
 * address is set.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;
using System.Drawing.Design;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.Web.Preview.UI.Controls;

namespace Microsoft.Silverlight
{
    /// <summary>
    /// XmlRoot fixes the XML namespace under which the part's public properties are serialized.
    /// </summary>
    [XmlRoot(Namespace = "Microsoft.Silverlight.MediaWebPart")]
    [ToolboxData("<{0}:MediaWebPart runat=server></{0}:MediaWebPart>")]
    public class MediaWebPart
        : Microsoft.SharePoint.WebPartPages.WebPart
    		,Microsoft.SharePoint.WebPartPages.Communication.ICellConsumer

    {
        /// <summary>
        /// Only PartCommunicationConnect sets this flag. It decides whether PartCommunicationInit
        /// raises CellConsumerInit.
        /// </summary>
        bool _connected = false;
        string _connectedWebPartTitle = string.Empty;
        string _connectedField = string.Empty;
        String _registrationErrorMsg = "An error has occurred trying to register your connection interfaces.";
        Boolean _registrationErrorOccurred = false;
        /// <summary>
        /// The field name and display name this consumer requests. PartCommunicationInit and
        /// GetInitEventArgs both send this same pair.
        /// </summary>
        private String _cellName = "MediaURL";
        private String _cellDisplayName = "Media URL";
        /// <summary>
        /// The last cell value received in CellReady, with backslashes changed to forward slashes.
        /// While it is empty, MediaSource is used instead.
        /// </summary>
        private string _connectedValue = string.Empty;
        /// <summary>
        /// Created in CreateChildControls, but added to Controls only in OnPreRender, and only when
        /// a media address is available.
        /// </summary>
        private Media media;
        
        /// <summary>
        /// PartCommunicationInit raises this to tell the connected provider which field this part
        /// wants.
        /// </summary>
        public event Microsoft.SharePoint.WebPartPages.Communication.CellConsumerInitEventHandler CellConsumerInit;

        #region "Web Part Properties"
        private bool _autoLoad;
        public bool AutoLoad
        {
            get { return _autoLoad; }
            set { _autoLoad = value; }
        }
        private bool _autoPlay;
        public bool AutoPlay
        {
            get { return _autoPlay; }
            set { _autoPlay = value; }
        }
        private bool _enableCaptions;
        public bool EnableCaptions
        {
            get { return _enableCaptions; }
            set { _enableCaptions = value; }
        }
        private int _mediaSkin;
        /// <summary>
        /// The skin number chosen in MediaToolPart. OnPreRender casts it straight to MediaSkinType,
        /// so the list values in the tool part have to match that enum's values.
        /// </summary>
        public int MediaSkin
        {
            get { return _mediaSkin; }
            set { _mediaSkin = value; }
        }
        private string _mediaSkinSource;
        public string MediaSkinSource
        {
            get { return _mediaSkinSource; }
            set { _mediaSkinSource = value; }
        }
        private string _mediaSource;
        public string MediaSource
        {
            get { return _mediaSource; }
            set { _mediaSource = value; }
        }
        private bool _muted;
        public bool Muted
        {
            get { return _muted; }
            set { _muted = value; }
        }
        private string _placeHolderSource;
        public string PlaceHolderSource
        {
            get { return _placeHolderSource; }
            set { _placeHolderSource = value; }
        }
        private string _queryString;
        public string QueryString
        {
            get { return _queryString; }
            set { _queryString = value; }
        }
 


        #endregion

        public MediaWebPart()
        {
        }

        protected override void CreateChildControls()
        {
            // Creating the control here means media is non-null both for CellReady, which calls
            // EnsureChildControls, and for OnPreRender.
            media = new Media();
        }

        protected override void OnPreRender(EventArgs e)
        {
            string media_URL;

            // A non-empty connected value always wins. For example, with MediaSource set to a.wmv
            // and a provider cell of b.wmv, b.wmv is played.
            media_URL = string.IsNullOrEmpty(_connectedValue) ? this.MediaSource : _connectedValue;

            // If the user didnt enter a media, render an error message.
            if (string.IsNullOrEmpty(media_URL))
            {
                System.Web.UI.WebControls.Label lblMessage = new System.Web.UI.WebControls.Label();
                lblMessage.Text = "Please select a media source for this control.";
                this.Controls.Add(lblMessage);
            }
            else
            {

                media.MediaUrl = media_URL;
                // Width and Height are the part's sizes held as strings. Unit.Parse turns a string
                // such as 400px into a Unit for the control.
                media.Width = Unit.Parse(this.Width);
                media.Height = Unit.Parse(this.Height);
                media.PlaceholderImageUrl = PlaceHolderSource;
                // A plain numeric cast: MediaSkin 6 becomes the MediaSkinType member whose value
                // is 6.
                media.MediaSkin = (MediaSkinType)MediaSkin;
                media.MediaSkinSource = MediaSkinSource;
                media.AutoPlay = AutoPlay;
                media.EnableCaptions = EnableCaptions;
                media.Muted = Muted;
                media.SilverlightBackColor = Color.Black;
                this.Controls.Add(media);
            }
            // The label or media control is added before the base PreRender handling, so it is
            // already in the control tree when rendering follows.
            base.OnPreRender(e);
            
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // A page may hold only one ScriptManager. An existing one is reused, and a new one is
            // created only when GetCurrent finds none.
            ScriptManager sm = ScriptManager.GetCurrent(this.Page);

            //ajax extensions script manager needed.

            if (null == sm)
            {
                sm = new ScriptManager();
                sm.ID = "ScriptManager1";
                sm.EnablePartialRendering = true;
                // Inserting at index 0 places the manager ahead of the Media control that
                // OnPreRender later adds to the same collection.
                this.Controls.AddAt(0, sm);
            }


        }

        public override ToolPart[] GetToolParts()
        {
            ToolPart[] toolparts;
            // The result lists MediaToolPart first, followed by the first two tool parts the base
            // supplies. Any further parts the base returns are left out.
            ToolPart[] webPartToolParts = base.GetToolParts();

            // Webpart specific tools are in this array. 
            toolparts = new ToolPart[3];

            toolparts[0] = new MediaToolPart();

            toolparts[1] = webPartToolParts[0];
            toolparts[2] = webPartToolParts[1];

            return toolparts;
        }

        public override void EnsureInterfaces()
        {
            try
            {
                // Only one connection is allowed, and it runs on the server. A SecurityException
                // here does not propagate; it sets a flag so that RenderWebPart writes an error
                // message instead of the part.
                RegisterInterface("MyCellConsumerInterface", "ICellConsumer", WebPart.LimitOneConnection, Microsoft.SharePoint.WebPartPages.Communication.ConnectionRunAt.Server, this, "", "Consume Cell From", "Consumes a single value from another Web Part.");
            }
            catch (System.Security.SecurityException)
            {
				_registrationErrorOccurred = true;
            }
        }
        public override Microsoft.SharePoint.WebPartPages.Communication.ConnectionRunAt CanRunAt()
        {
            // Matches the ConnectionRunAt.Server value passed in EnsureInterfaces, so the
            // connection is handled on the server side only.
            return Microsoft.SharePoint.WebPartPages.Communication.ConnectionRunAt.Server;
        }
        
        // Called when a portal connection has been made with this Web Part.
        public override void PartCommunicationConnect(String interfaceName, WebPart connectedPart, String connectedInterfaceName, Microsoft.SharePoint.WebPartPages.Communication.ConnectionRunAt runAt)
        {
            // Only the interface name registered in EnsureInterfaces marks the part as connected.
            // The provider's title is stored HTML-encoded, or as empty when no part is passed.
            if (interfaceName == "MyCellConsumerInterface")
            {
                _connected = true;
                _connectedWebPartTitle = connectedPart == null ? "" : SPEncode.HtmlEncode(connectedPart.Title);
            }
        }

        // Callback method for cell provider to initialize with information about the cell that will be provided.
        public void CellProviderInit(Object sender, Microsoft.SharePoint.WebPartPages.Communication.CellProviderInitEventArgs cellProviderInitEventArgs)
        {
            // Keeps the provider's field display name in HTML-encoded form.
            _connectedField = SPEncode.HtmlEncode(cellProviderInitEventArgs.FieldDisplayName);
        }

        // Callback method for cell provider to provide cell.
        public void CellReady(Object sender, Microsoft.SharePoint.WebPartPages.Communication.CellReadyEventArgs cellReadyEventArgs)
        {
            // Makes sure media exists before OnPreRender reads the value stored here.
            EnsureChildControls();
            // A null cell leaves any earlier value in place; with none, MediaSource is used.
            if (cellReadyEventArgs.Cell != null)
            {
                // Any cell object is turned into text. Backslashes then become forward slashes, so
                // a cell of clips\intro.wmv is used as clips/intro.wmv.
                _connectedValue = cellReadyEventArgs.Cell.ToString();
                if (_connectedValue.Contains(@"\")) _connectedValue = _connectedValue.Replace('\\', '/');
                
            }
        }
        
        // Called once the connection has been made with the provider Web Part available.
        public override void PartCommunicationInit()
        {
            // Nothing is requested unless PartCommunicationConnect saw the registered interface,
            // and then only when a handler is attached to CellConsumerInit.
            if (_connected)
            {
                if (CellConsumerInit != null)
                {
                    Microsoft.SharePoint.WebPartPages.Communication.CellConsumerInitEventArgs cellConsumerInitEventArgs = new Microsoft.SharePoint.WebPartPages.Communication.CellConsumerInitEventArgs();
                    cellConsumerInitEventArgs.FieldName = _cellName;
                    cellConsumerInitEventArgs.FieldDisplayName = _cellDisplayName;
                    // Raise event that initializes the consumer. This tells the server-side providers that we want a cell.
                    CellConsumerInit(this, cellConsumerInitEventArgs);
                }
            }
        }

        public override Microsoft.SharePoint.WebPartPages.Communication.InitEventArgs GetInitEventArgs(string interfaceName)
        {
            // For the registered interface this returns the same field name and display name as
            // PartCommunicationInit. Any other interface name gets null.
            if (interfaceName == "MyCellConsumerInterface")
            {
                Microsoft.SharePoint.WebPartPages.Communication.CellConsumerInitEventArgs e = new Microsoft.SharePoint.WebPartPages.Communication.CellConsumerInitEventArgs();
				e.FieldName = _cellName;
				e.FieldDisplayName = _cellDisplayName;
                return e;
            }
            else
                return null;
        }
        
        protected override void RenderWebPart(HtmlTextWriter output)
        {
            // If registration hit a SecurityException, only the fixed message is written and the
            // part's own content is not rendered.
            if (_registrationErrorOccurred)
            {
                output.Write(_registrationErrorMsg);
            }
            else
                base.RenderWebPart(output);
        }        
    }
}
