<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.FindPolygon" %>
<!DOCTYPE html>
<html>
<head><title>Project polygon</title></head>
<body>
    <form id="polygonform" runat="server">
        <input type="hidden" name="ID" value="<%= mgPolygonID %>" />
        <input type="hidden" id="px1" runat="server" />
        <input type="hidden" id="py1" runat="server" />
        <input type="text" id="StartDate" runat="server" />
        <input type="text" id="ProjectNum" runat="server" />
        <input type="text" id="ProjectName" runat="server" />
        <asp:DropDownList ID="drpSiteTypes" runat="server" />
        <input type="text" id="ProjectDesc" runat="server" />
        <asp:DropDownList ID="DrpPriority" runat="server" />
        <asp:DropDownList ID="DrpPrefStatus" runat="server" />
        <asp:DropDownList ID="DrpCoordinator" runat="server" />
        <input type="text" id="Comment" runat="server" />
        <asp:DropDownList ID="DrpOrderer" runat="server" />
        <input type="text" id="ContactOrderer" runat="server" />
        <asp:DropDownList ID="DrpSponsor" runat="server" />
        <input type="text" id="ContactSponsor" runat="server" />
        <asp:Button ID="btnsave" runat="server" Text="שמור" OnClick="btnsave_Click" />
        <asp:Button ID="Button2" runat="server" Text="סגור" OnClick="Button2_Click" />
    </form>
</body>
</html>
