<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix._Default" %>
<!DOCTYPE html>
<html>
<head><title>GalveNix</title></head>
<body>
    <iframe id="viewerFrame" name="viewerFrame" style="width:100%;height:100%;border:0"
        src="../mapguide/mapviewerajax/?WEBLAYOUT=<%= HttpUtility.UrlEncode(webLayout) %>&amp;SESSION=<%= sessionId %>"></iframe>
    <span id="sessionId" style="display:none"><%= sessionId %></span>
    <span id="webLayout" style="display:none"><%= webLayout %></span>
</body>
</html>
