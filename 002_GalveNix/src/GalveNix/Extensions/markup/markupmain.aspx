<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix.Extensions.markup.markupmain" %>
<!DOCTYPE html>
<html>
<head><title>שכבות סימון</title>
<% if (refreshMap) { %><script type="text/javascript">try { parent.parent.Refresh(); } catch (e) { }</script><% } %>
</head>
<body dir="rtl">
    <form id="markupForm" method="post" action="markupmain.aspx">
        <input type="hidden" name="SESSION" value="<%= _sesseion %>" />
        <input type="hidden" name="MAPNAME" value="<%= _mapName %>" />
        <select id="availableMarkup" name="MARKUPLAYER" size="6">
<% if (availableMarkup != null) foreach (System.Collections.DictionaryEntry item in availableMarkup) { %>            <option value="<%= HttpUtility.HtmlAttributeEncode((string)item.Key) %>"><%= HttpUtility.HtmlEncode(item.Value) %></option>
<% } %>        </select>
        <button type="submit" name="MARKUPCOMMAND" value="2">פתח</button>
        <button type="submit" name="MARKUPCOMMAND" value="3">מחק</button>
        <a href="new_markup.aspx?SESSION=<%= HttpUtility.UrlEncode(_sesseion) %>&amp;MAPNAME=<%= HttpUtility.UrlEncode(_mapName) %>">שכבה חדשה</a>
        <select id="openMarkup" name="OPENMARKUP" size="6">
<% if (openMarkup != null) foreach (System.Collections.DictionaryEntry item in openMarkup) { %>            <option value="<%= HttpUtility.HtmlAttributeEncode((string)item.Key) %>"><%= HttpUtility.HtmlEncode(item.Value) %></option>
<% } %>        </select>
        <button type="submit" name="MARKUPCOMMAND" value="6">סגור</button>
        <button type="submit" formaction="/CALVETIA/Extensions/markup/editmarkup.aspx">ערוך</button>
        <asp:Literal ID="UnSuccessText" runat="server" />
        <div id="error"><%= HttpUtility.HtmlEncode(errorMsg) %></div>
    </form>
</body>
</html>
