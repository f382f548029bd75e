<%@ Control Language="C#" AutoEventWireup="true" Inherits="GalveNix.Controls.MaintenanceControl" %>
<%@ Register Src="~/Controls/FeatureEditorControl.ascx" TagPrefix="uc" TagName="FeatureEditorControl" %>
<%@ Register Src="~/Controls/FeatureLogControl.ascx" TagPrefix="uc" TagName="FeatureLogControl" %>
<asp:Panel ID="panelNewEntry" runat="server" Visible="false">
    <asp:DropDownList ID="ddlInfraType" runat="server" />
    <asp:Button ID="btnAdd" runat="server" Text="הוסף תחזוקה" OnClick="AddNewFeature" />
</asp:Panel>
<asp:Panel ID="panelDeleteEntry" runat="server" Visible="false">
    <asp:Button ID="btnDelete" runat="server" Text="מחק תחזוקה" OnClick="DeleteFeature" />
</asp:Panel>
<uc:FeatureEditorControl ID="MaintenanceEditorControl" runat="server" Visible="false" />
<uc:FeatureLogControl ID="featureLogControl" runat="server" Visible="false" Title="היסטוריית שינויים" />
