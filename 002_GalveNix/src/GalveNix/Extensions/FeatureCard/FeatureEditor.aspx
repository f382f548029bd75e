<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix.Extensions.FeatureCard.FeatureEditor" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<%@ Register Src="~/Controls/FeatureEditorControl.ascx" TagPrefix="uc" TagName="FeatureEditorControl" %>
<%@ Register Src="~/Controls/UploaderControl.ascx" TagPrefix="uc" TagName="UploaderControl" %>
<%@ Register Src="~/Controls/MaintenanceControl.ascx" TagPrefix="uc" TagName="MaintenanceControl" %>
<!DOCTYPE html>
<html>
<head><title>כרטיס ישות</title></head>
<body dir="rtl">
    <form id="form1" runat="server" enctype="multipart/form-data">
        <ajaxToolkit:ToolkitScriptManager ID="scriptManager" runat="server" />
        <asp:Label ID="lblLayerLegend" runat="server" />
        <ajaxToolkit:TabContainer ID="FeatureTabs" runat="server">
            <ajaxToolkit:TabPanel ID="PropertiesTab" runat="server" HeaderText="מאפיינים">
                <ContentTemplate>
                    <uc:FeatureEditorControl ID="featureEditorControl" runat="server" />
                </ContentTemplate>
            </ajaxToolkit:TabPanel>
            <ajaxToolkit:TabPanel ID="FilesTab" runat="server" HeaderText="קבצים">
                <ContentTemplate>
                    <asp:Panel ID="FileUploaderDisabled" runat="server">אין קבצים לישות זו</asp:Panel>
                    <uc:UploaderControl ID="FileUploadControl" runat="server" Visible="false" />
                </ContentTemplate>
            </ajaxToolkit:TabPanel>
            <ajaxToolkit:TabPanel ID="MaintenanceTab" runat="server" HeaderText="תחזוקה">
                <ContentTemplate>
                    <uc:MaintenanceControl ID="maintenanceControl" runat="server" />
                </ContentTemplate>
            </ajaxToolkit:TabPanel>
        </ajaxToolkit:TabContainer>
        <asp:Literal ID="scriptHole" runat="server" />
    </form>
</body>
</html>
