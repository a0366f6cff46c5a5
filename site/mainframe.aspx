<%@ Page Language="C#" AutoEventWireup="false" Inherits="Autodesk.Productstream.Compass.Webserver.MainFrame" %>
<!DOCTYPE html>
<html>
<head><title></title></head>
<body style="margin:0;overflow:hidden">
<iframe id="webpageFrame" runat="server" frameborder="0" style="position:absolute;width:100%;height:100%;border:0"></iframe>
<div id="semiTransparentDiv" style="display:none;position:absolute;left:0;top:0;width:100%;height:100%;background:#000;opacity:0.3"></div>
<div id="semiTransparentLoadingDiv" style="display:none;position:absolute;left:0;top:0;width:100%;height:100%;cursor:wait"></div>
<div id="dialogContent" style="display:none;position:absolute"></div>
<div id="questionDialogContent" style="display:none;position:absolute"></div>
</body>
</html>
