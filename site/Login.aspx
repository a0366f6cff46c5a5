<%@ Page Language="C#" AutoEventWireup="false" MasterPageFile="~/ProductPage.Master" Inherits="Autodesk.Productstream.Compass.Webserver.Login" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolder1" runat="server">
<p><asp:Label id="prompt" runat="server"/></p>
<asp:Label id="username" runat="server"/><br/>
<asp:TextBox id="controlname" runat="server"/><br/>
<asp:Label id="userpassword" runat="server"/><br/>
<asp:TextBox id="controlpassword" runat="server" TextMode="Password"/><br/>
<select id="languageDropDownList" runat="server" onchange="window.location.href=this.value;"></select>
<asp:Button id="controllogin" runat="server"/>
<asp:RequiredFieldValidator id="usernamevalidator" runat="server" ControlToValidate="controlname" Display="Dynamic"/>
<asp:CustomValidator id="loginvalidator" runat="server" Display="Dynamic"/>
<asp:CustomValidator id="licencevalidator" runat="server" Display="Dynamic"/>
<asp:CustomValidator id="servervalidator" runat="server" Display="Dynamic"/>
<input type="hidden" id="languageInput" runat="server"/>
<input type="hidden" id="dummyinput" runat="server"/>
</asp:Content>
