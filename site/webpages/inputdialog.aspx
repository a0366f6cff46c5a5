<%@ Page Language="C#" AutoEventWireup="false" Inherits="Autodesk.Productstream.Compass.Webserver.UI.Dialog.InputDialog" %>
