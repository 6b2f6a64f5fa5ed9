// Stand-in for the ASP.NET AJAX media player control, which no registry serves: a small working
// replacement that renders an HTML5 video element from its properties.
using System;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.Web.Preview.UI.Controls
{
    public enum MediaSkinType { Professional, AudioGray, Basic, Blitz, Classic, Expression, Console, Simple }

    public class Media : WebControl
    {
        public Media() : base("video")
        {
        }

        public string MediaUrl { get; set; }
        public string PlaceholderImageUrl { get; set; }
        public MediaSkinType MediaSkin { get; set; }
        public string MediaSkinSource { get; set; }
        public bool AutoPlay { get; set; }
        public bool EnableCaptions { get; set; }
        public bool Muted { get; set; }

        public Color SilverlightBackColor
        {
            get { return BackColor; }
            set { BackColor = value; }
        }

        // Like the control it stands in for, it needs a ScriptManager on the page.
        protected override void OnPreRender(EventArgs e)
        {
            if (ScriptManager.GetCurrent(Page) == null)
                throw new InvalidOperationException("The control with ID '" + ID + "' requires a ScriptManager on the page.");
            base.OnPreRender(e);
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute("src", MediaUrl);
            if (!string.IsNullOrEmpty(PlaceholderImageUrl)) writer.AddAttribute("poster", PlaceholderImageUrl);
            // A custom skin source is shown in place of the named skin.
            writer.AddAttribute("data-skin", string.IsNullOrEmpty(MediaSkinSource) ? MediaSkin.ToString() : MediaSkinSource);
            if (AutoPlay) writer.AddAttribute("autoplay", "autoplay");
            if (Muted) writer.AddAttribute("muted", "muted");
            if (EnableCaptions) writer.AddAttribute("data-captions", "on");
            writer.AddAttribute("controls", "controls");
            base.AddAttributesToRender(writer);
        }
    }
}
