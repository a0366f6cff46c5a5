<%@ Page Language="C#" AutoEventWireup="false" Inherits="Autodesk.Productstream.Compass.Webserver.Logout" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form" runat="server">
<p><asp:Label id="logoutmessage" runat="server"/></p>
<p><asp:Label id="logoutstatus" runat="server"/></p>
<asp:Button id="windowclosebutton" runat="server" OnClientClick="top.window.close();return false;"/>
<asp:Button id="gotologin" runat="server" OnClick="gotologin_Click"/>
</form>
</body>
</html>
