<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/mpTaskPanel.master" Inherits="GalveNix.Extensions.markup.newmarkup" %>
<asp:Content ID="Header" ContentPlaceHolderID="HeaderPlace" runat="server">שכבת סימון חדשה</asp:Content>
<asp:Content ID="Body" ContentPlaceHolderID="ContentPlace" runat="server">
    <input type="hidden" name="SESSION" value="<%= args == null ? "" : args["SESSION"] %>" />
    <input type="hidden" name="MAPNAME" value="<%= args == null ? "" : args["MAPNAME"] %>" />
    <input type="hidden" name="MARKUPCOMMAND" value="1" />
    <input type="text" name="MARKUPNAME" value="" />
    <label>LABELSIZEUNITS <input type="text" name="LABELSIZEUNITS" value="Points" /></label>
    <label>LABELFONTSIZE <input type="text" name="LABELFONTSIZE" value="10" /></label>
    <label>LABELFORECOLOR <input type="text" name="LABELFORECOLOR" value="000000" /></label>
    <label>LABELBACKCOLOR <input type="text" name="LABELBACKCOLOR" value="FFFFFF" /></label>
    <label>LABELBACKSTYLE <input type="text" name="LABELBACKSTYLE" value="Ghosted" /></label>
    <label>LABELBOLD <input type="checkbox" name="LABELBOLD" value="1" /></label>
    <label>LABELITALIC <input type="checkbox" name="LABELITALIC" value="1" /></label>
    <label>LABELUNDERLINE <input type="checkbox" name="LABELUNDERLINE" value="1" /></label>
    <label>MARKERSIZEUNITS <input type="text" name="MARKERSIZEUNITS" value="Points" /></label>
    <label>MARKERSIZE <input type="text" name="MARKERSIZE" value="10" /></label>
    <label>MARKERTYPE <input type="text" name="MARKERTYPE" value="Square" /></label>
    <label>MARKERCOLOR <input type="text" name="MARKERCOLOR" value="FF0000" /></label>
    <label>LINEPATTERN <input type="text" name="LINEPATTERN" value="Solid" /></label>
    <label>LINETHICKNESS <input type="text" name="LINETHICKNESS" value="1" /></label>
    <label>LINECOLOR <input type="text" name="LINECOLOR" value="0000FF" /></label>
    <label>LINESIZEUNITS <input type="text" name="LINESIZEUNITS" value="Points" /></label>
    <label>FILLPATTERN <input type="text" name="FILLPATTERN" value="Solid" /></label>
    <label>FILLTRANSPARENCY <input type="text" name="FILLTRANSPARENCY" value="0" /></label>
    <label>FILLFORECOLOR <input type="text" name="FILLFORECOLOR" value="00FF00" /></label>
    <label>FILLBACKCOLOR <input type="text" name="FILLBACKCOLOR" value="FFFFFF" /></label>
    <label>FILLBACKTRANS <input type="checkbox" name="FILLBACKTRANS" value="1" /></label>
    <label>BORDERPATTERN <input type="text" name="BORDERPATTERN" value="Solid" /></label>
    <label>BORDERTHICKNESS <input type="text" name="BORDERTHICKNESS" value="1" /></label>
    <label>BORDERCOLOR <input type="text" name="BORDERCOLOR" value="000000" /></label>
    <label>BORDERSIZEUNITS <input type="text" name="BORDERSIZEUNITS" value="Points" /></label>
    <label>MARKUPURL <input type="text" name="MARKUPURL" value="" /></label>
    <input type="submit" value="צור" formaction="markupmain.aspx" />
    <div id="error"><%= HttpUtility.HtmlEncode(errorMsg) %></div>
</asp:Content>
