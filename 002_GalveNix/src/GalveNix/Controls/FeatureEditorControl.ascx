<%@ Control Language="C#" AutoEventWireup="true" Inherits="GalveNix.Controls.FeatureEditorControl" %>
<asp:Panel ID="SdfEditorPanel" runat="server" Visible="false">
    <a href="#" onclick="ShowSdfEditorDialog(document.getElementById('<%= SdfFileName.ClientID %>').value, ''); return false;">עריכת טבלאות עזר</a>
</asp:Panel>
<asp:HiddenField ID="SdfFileName" runat="server" />
<asp:DetailsView ID="_FeatureCard" runat="server" AutoGenerateRows="false" />
