<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.SearchInBlock._default" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Search</title>
    <script type="text/javascript">
        function CellClicked(xml) { try { parent.parent.SetSelectionXML(xml); } catch (e) { } }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="scriptManager" runat="server" EnablePageMethods="true" />
        <select id="txtCities" runat="server"></select>
        <asp:Button ID="btnSearch" runat="server" OnClick="SearchMulti" />
        <asp:Panel ID="_ErrorMessage" runat="server"></asp:Panel>
        <asp:Panel ID="ResultPanelTitle" runat="server"><asp:Literal ID="litResultPanelTitle" runat="server" /></asp:Panel>
        <asp:Panel ID="ResultPanel" runat="server" Visible="false"><asp:Literal ID="ResultContainer" runat="server" /></asp:Panel>
        <asp:Panel ID="SelectedPanel" runat="server"><asp:Literal ID="SelectedContainer" runat="server" /></asp:Panel>
    </form>
</body>
</html>
