<%@ Page Language="C#" AutoEventWireup="true" Inherits="Autodesk.Productstream.Compass.Webserver.Prerequisites" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body>
<form id="form1" runat="server">
<ul>
<li><asp:Label id="activatecookieandpopup" runat="server"/></li>
<li><asp:Label id="refreshbyf5" runat="server"/></li>
<li><asp:Label id="forwardsbackwards" runat="server"/></li>
<li><asp:Label id="activexcontrol" runat="server"/></li>
<li><asp:Label id="windowclosebutton" runat="server"/></li>
</ul>
</form>
</body>
</html>
