<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.SearchInBlock.Cascade" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title><%= AppName %></title>
    <script type="text/javascript">
        function CellClicked(xml) { try { parent.parent.SetSelectionXML(xml); } catch (e) { } }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <select id="txtCities" runat="server"></select>
        <select id="txtStreets" runat="server"></select>
        <div id="selectedStreets" runat="server"></div>
        <asp:Button ID="btnSearch" runat="server" Text="חפש" OnClick="SearchMulti" />
        <asp:Panel ID="_ErrorMessage" runat="server"></asp:Panel>
        <asp:Panel ID="ResultPanelTitle" runat="server"><asp:Literal ID="litResultPanelTitle" runat="server" /></asp:Panel>
        <asp:Panel ID="ResultPanel" runat="server" Visible="false"><asp:Literal ID="ResultContainer" runat="server" /></asp:Panel>
        <asp:Panel ID="SelectedPanel" runat="server"><asp:Literal ID="SelectedContainer" runat="server" /></asp:Panel>
    </form>
</body>
</html>
