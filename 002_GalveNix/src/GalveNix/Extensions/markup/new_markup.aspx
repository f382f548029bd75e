<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/mpTaskPanel.master" Inherits="GalveNix.Extensions.markup.newmarkup" %>
<asp:Content ID="Header" ContentPlaceHolderID="HeaderPlace" runat="server">שכבת סימון חדשה</asp:Content>
<asp:Content ID="Body" ContentPlaceHolderID="ContentPlace" runat="server">
    <input type="hidden" name="SESSION" value="<%= args == null ? "" : args["SESSION"] %>" />
    <input type="hidden" name="MAPNAME" value="<%= args == null ? "" : args["MAPNAME"] %>" />
    <input type="hidden" name="MARKUPCOMMAND" value="1" />
    <input type="text" name="MARKUPNAME" value="" />
    <div id="error"><%= HttpUtility.HtmlEncode(errorMsg) %></div>
</asp:Content>
