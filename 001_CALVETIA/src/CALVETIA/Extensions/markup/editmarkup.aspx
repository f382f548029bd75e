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
        <input type="text" name="GEOMETRY" value="" />
        <input type="text" name="TEXT" value="" />
        <button type="submit" name="EDITCOMMAND" value="1">הוסף נקודה</button>
        <button type="submit" name="EDITCOMMAND" value="3">הוסף קו</button>
        <button type="submit" name="EDITCOMMAND" value="5">הוסף פוליגון</button>
        <button type="submit" name="EDITCOMMAND" value="8">הוסף חיץ</button>
        <select id="markupFeatures" name="MARKUPFEATURE" size="10">
<% if (markupFeatures != null) foreach (var item in markupFeatures) { %>            <option value="<%= item.Key %>"><%= HttpUtility.HtmlEncode(item.Value) %></option>
<% } %>        </select>
        <button type="submit" name="EDITCOMMAND" value="6">מחק</button>
        <input type="text" name="UPDATETEXT" value="" />
        <button type="submit" name="EDITCOMMAND" value="7">עדכן טקסט</button>
        <asp:Literal ID="UnSuccessText" runat="server" />
        <div id="error"><%= HttpUtility.HtmlEncode(errorMsg) %></div>
    </form>
</body>
</html>
