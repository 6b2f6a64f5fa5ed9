/*
 * Builds the editing panel shown in the SharePoint tool pane for a MediaWebPart, and copies values
 * both ways between its controls and that part's properties. OnInit takes the web part being
 * edited from the parent tool pane. CreateChildControls then fills a one-column table of check
 * boxes, text boxes and a skin list from that part's current settings. ApplyChanges writes the
 * controls' values back to the same part. The mediaWebPart field links these steps, so OnInit has
 * to run before the other two.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace Microsoft.Silverlight
{
    public class MediaToolPart : ToolPart
    {
        /// <summary>
        /// The part being edited. OnInit sets it, and both CreateChildControls and ApplyChanges
        /// read and write its properties through it.
        /// </summary>
        private MediaWebPart mediaWebPart;
        private CheckBox chkAutoPlay;
        private CheckBox chkEnableCaptions;
        private CheckBox chkMuted;
        private TextBox txtMediaSource;
        private TextBox txtPlaceHolderSource;
        private TextBox txtMediaSkinSource;
        private DropDownList cboMediaSkin;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            this.Title = "Silverlight Media Player";
            // The as cast yields the selected part typed as MediaWebPart. Every later method
            // reaches the part's settings only through this reference.
            this.mediaWebPart = this.ParentToolPane.SelectedWebPart as MediaWebPart; 
        }


        protected override void CreateChildControls()
        {

            // tc and tr1 are reused for every setting. Each block creates a new row and cell, adds
            // the control (or a label cell plus a control cell), then appends the row, giving one
            // setting per row.
            TableCell tc;

            Table table1 = new Table();

            table1.Width = Unit.Percentage(100);

            TableRow tr1 = new TableRow();

            tc = new TableCell();

            chkAutoPlay = new CheckBox();
            chkAutoPlay.Text = "Auto Play";
            chkAutoPlay.Checked = mediaWebPart.AutoPlay;
            tc.Controls.Add(chkAutoPlay);

            tr1.Cells.Add(tc);

            table1.Rows.Add(tr1);

            tr1 = new TableRow();

            tc = new TableCell();

            chkEnableCaptions = new CheckBox();
            chkEnableCaptions.Text = "Enable Captions";
            chkEnableCaptions.Checked = mediaWebPart.EnableCaptions;
            tc.Controls.Add(chkEnableCaptions);

            tr1.Cells.Add(tc);

            table1.Rows.Add(tr1);

            tr1 = new TableRow();

            tc = new TableCell();

            chkMuted = new CheckBox();
            chkMuted.Text = "Muted";
            chkMuted.Checked = mediaWebPart.Muted;
            tc.Controls.Add(chkMuted);

            tr1.Cells.Add(tc);

            table1.Rows.Add(tr1);

            tr1 = new TableRow();

            tc = new TableCell();

            System.Web.UI.WebControls.Label l1 = new System.Web.UI.WebControls.Label();

            l1.Text = "Media Source";

            tc.Controls.Add(l1);

            tr1.Cells.Add(tc);

            tc = new TableCell();

            txtMediaSource = new TextBox();
            // A null MediaSource shows as an empty box. Because ApplyChanges writes the box's text
            // back, a null source is saved as an empty string.
            txtMediaSource.Text = string.IsNullOrEmpty(mediaWebPart.MediaSource)
                    ? string.Empty : mediaWebPart.MediaSource;


            tc.Controls.Add(txtMediaSource);

            tr1.Cells.Add(tc);

            table1.Rows.Add(tr1);

            tr1 = new TableRow();

            tc = new TableCell();

            l1 = new System.Web.UI.WebControls.Label();

            l1.Text = "Placeholder Source";

            tc.Controls.Add(l1);

            tr1.Cells.Add(tc);

            tc = new TableCell();

            txtPlaceHolderSource = new TextBox();
            txtPlaceHolderSource.Text = string.IsNullOrEmpty(mediaWebPart.PlaceHolderSource)
                    ? string.Empty : mediaWebPart.PlaceHolderSource;


            tc.Controls.Add(txtPlaceHolderSource);

            tr1.Cells.Add(tc);

            table1.Rows.Add(tr1);

            tr1 = new TableRow();

            tc = new TableCell();

            l1 = new System.Web.UI.WebControls.Label();

            l1.Text = "Default Media Skin";

            tc.Controls.Add(l1);

            tr1.Cells.Add(tc);

            tc = new TableCell();

            cboMediaSkin = new DropDownList();

            // List order is not value order: Console carries 6 and Expression carries 5. The
            // stored number therefore comes from the item's Value, not its position, so choosing
            // Console saves MediaSkin = 6.
            cboMediaSkin.Items.Add(new ListItem("Professional","0"));
            cboMediaSkin.Items.Add(new ListItem("Audio Gray", "1"));
            cboMediaSkin.Items.Add(new ListItem("Basic", "2"));
            cboMediaSkin.Items.Add(new ListItem("Blitz", "3"));
            cboMediaSkin.Items.Add(new ListItem("Classic", "4"));
            cboMediaSkin.Items.Add(new ListItem("Console", "6"));
            cboMediaSkin.Items.Add(new ListItem("Expression", "5"));
            cboMediaSkin.Items.Add(new ListItem("Simple", "7"));
            // Preselects the item whose Value equals the part's current skin number. For example,
            // MediaSkin 3 preselects Blitz.
            cboMediaSkin.SelectedValue = mediaWebPart.MediaSkin.ToString();

            tc.Controls.Add(cboMediaSkin);

            tr1.Cells.Add(tc);

            table1.Rows.Add(tr1);

            tr1 = new TableRow();

            tc = new TableCell();

            l1 = new System.Web.UI.WebControls.Label();

            l1.Text = "Custom Media Skin Source";

            tc.Controls.Add(l1);

            tr1.Cells.Add(tc);

            tc = new TableCell();

            txtMediaSkinSource = new TextBox();
            txtMediaSkinSource.Text = string.IsNullOrEmpty(mediaWebPart.MediaSkinSource)
                    ? string.Empty : mediaWebPart.MediaSkinSource;


            tc.Controls.Add(txtMediaSkinSource);

            tr1.Cells.Add(tc);

            table1.Rows.Add(tr1);

            Controls.Add(table1);
        }

        public override void ApplyChanges()
        {
            // The base ToolPart handling runs first, then each control is copied into the part
            // being edited.
            base.ApplyChanges();

            mediaWebPart.AutoPlay = chkAutoPlay.Checked;
            mediaWebPart.EnableCaptions = chkEnableCaptions.Checked;
            mediaWebPart.Muted = chkMuted.Checked;
            mediaWebPart.MediaSource = txtMediaSource.Text;
            mediaWebPart.PlaceHolderSource = txtPlaceHolderSource.Text;
            mediaWebPart.MediaSkinSource = txtMediaSkinSource.Text;
            // Every item Value is a digit string, so parsing yields the chosen skin number.
            // MediaWebPart later casts that number to MediaSkinType.
            mediaWebPart.MediaSkin = int.Parse(cboMediaSkin.SelectedValue);
        }
    }

}
