<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.markup.editmarkup" %>
<!DOCTYPE html>
<html>
<head><title>עריכת סימון</title>
<% if (refreshMap) { %><script type="text/javascript">try { parent.parent.Refresh(); } catch (e) { }</script><% } %>
</head>
<body dir="rtl">
    <form id="editForm" method="post" action="editmarkup.aspx">
        <input type="hidden" name="SESSION" value="<%= args == null ? "" : args["SESSION"] %>" />
        <input type="hidden" name="MAPNAME" value="<%= args == null ? "" : args["MAPNAME"] %>" />
        <input type="hidden" name="OPENMARKUP" value="<%= args == null ? "" : args["OPENMARKUP"] %>" />
        <input type="hidden" name="EDITCOMMAND" value="" />
        <input type="hidden" name="GEOMETRY" value="" />
        <input type="text" name="TEXT" value="" />
        <select id="markupFeatures" name="MARKUPFEATURE" size="10">
<% if (markupFeatures != null) foreach (var item in markupFeatures) { %>            <option value="<%= item.Key %>"><%= HttpUtility.HtmlEncode(item.Value) %></option>
<% } %>        </select>
        <input type="text" name="UPDATETEXT" value="" />
        <asp:Literal ID="UnSuccessText" runat="server" />
        <div id="error"><%= HttpUtility.HtmlEncode(errorMsg) %></div>
    </form>
</body>
</html>
