<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Media web part</title></head>
<body>
  <form runat="server">
    <mw:MediaWebPart ID="Media1" runat="server" Title="Media" MediaSource="media/intro.mp4"
      PlaceHolderSource="media/intro.jpg" Width="640px" Height="360px" MediaSkin="3" AutoPlay="true" EnableCaptions="true" Muted="true" />
    <h2>Media URL provider</h2>
    <ex:TextCellProvider ID="Provider1" runat="server" Title="Media URL provider" />
    <sp:CellConnection runat="server" ProviderID="Provider1" ConsumerID="Media1" />
    <h2>Tool pane</h2>
    <sp:ToolPane ID="Pane1" runat="server" WebPartID="Media1" />
  </form>
</body>
</html>
