<%@ Page Language="C#" %>
<% Response.Redirect("Login.aspx"); %>
