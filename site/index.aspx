<%@ Page Language="C#" AutoEventWireup="false" Inherits="Autodesk.Productstream.Compass.Webserver.Index" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body style="margin:0;overflow:hidden">
<iframe id="mainframe" name="mainframe" runat="server" frameborder="0" style="position:absolute;width:100%;height:100%;border:0"></iframe>
</body>
</html>
