<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix.Extensions.markup.newmarkup" %>
<!DOCTYPE html>
<html>
<head><title>שכבת סימון חדשה</title></head>
<body dir="rtl">
    <form id="newMarkupForm" method="post" action="markupmain.aspx">
        <input type="hidden" name="SESSION" value="<%= args == null ? "" : args["SESSION"] %>" />
        <input type="hidden" name="MAPNAME" value="<%= args == null ? "" : args["MAPNAME"] %>" />
        <input type="hidden" name="MARKUPCOMMAND" value="1" />
        <input type="text" name="MARKUPNAME" value="" />
        <div id="error"><%= HttpUtility.HtmlEncode(errorMsg) %></div>
    </form>
</body>
</html>
