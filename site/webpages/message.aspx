<%@ Page Language="C#" AutoEventWireup="false" Inherits="Autodesk.Productstream.Compass.Webserver.UI.Pages.WebViewException" %>
<!DOCTYPE html>
<html>
<head runat="server"><title></title></head>
<body style="margin:0;font-family:sans-serif">
<table cellspacing="0" cellpadding="6" style="width:100%;background-color:<%= backgroundcolor %>">
<tr><td><%= logofilename %></td><td align="right"><%= additionalimage %></td></tr>
</table>
<table style="width:<%= tablewidth %>px;margin:40px auto"><tr><td>
<p><asp:Label id="message" runat="server"/></p>
<p><asp:Label id="label" runat="server"/> <asp:Label id="logoutstatus" runat="server"/></p>
<a href="../logout.aspx" target="_top"><asp:Label id="logoutmessage" runat="server" Text="Log out"/></a>
</td></tr></table>
</body>
</html>
