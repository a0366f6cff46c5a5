<%@ Page Language="C#" AutoEventWireup="false" Inherits="Autodesk.Productstream.Compass.Webserver.UI.Pages.UploadFile" %>
<asp:PlaceHolder id="PlaceHolder1" runat="server">
<table width="100%" style="background-color:<%= backgroundcolor %>"><tr><td width="<%= tablewidth %>"><%= logofilename %></td><td align="right"><%= additionalimage %></td></tr></table>
<h3><asp:Label id="Label" runat="server"/></h3>
<p><asp:Label id="Label2" runat="server"/></p>
<p><input id="fileInput" type="file" runat="server"/>
<asp:RequiredFieldValidator id="fileInputValidator" runat="server" ControlToValidate="fileInput" Display="Dynamic"/>
<asp:CustomValidator id="fileValidator" runat="server" Display="Dynamic"/></p>
<p><asp:Button id="submit" runat="server"/></p>
</asp:PlaceHolder>
