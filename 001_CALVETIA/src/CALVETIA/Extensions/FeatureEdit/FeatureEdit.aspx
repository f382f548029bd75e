<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.FeatureEdit.FeatureEdit" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>עריכת מאפיינים</title></head>
<body dir="rtl">
    <form id="form1" runat="server">
        <asp:ScriptManager ID="scriptManager" runat="server" />
        <asp:Label ID="_HeaderText" runat="server" />
        <asp:DetailsView ID="_FeatureCard" runat="server" AutoGenerateRows="false" />
        <asp:Panel ID="SdfEditorPanel" runat="server" Visible="false">
            <a href="#" onclick="ShowSdfEditorDialog(document.getElementById('<%= SdfFileName.ClientID %>').value, ''); return false;">עריכת טבלאות עזר</a>
        </asp:Panel>
        <div id="isedit" runat="server"></div>
        <asp:HiddenField ID="SdfFileName" runat="server" />
    </form>
</body>
</html>
