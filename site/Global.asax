<%@ Application Inherits="Autodesk.Productstream.Compass.Webserver.WebServerApplication" Language="C#" %>
