<%@ Control Language="C#" AutoEventWireup="true" Inherits="GalveNix.Controls.UploaderControl" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
        <asp:Panel ID="panelControlError" runat="server" Visible="false"><asp:Label ID="lblControlError" runat="server" /></asp:Panel>
        <asp:Panel ID="UploaderPanel" runat="server">
            <ajaxToolkit:AsyncFileUpload ID="fileAsyncUpload" runat="server" />
            <asp:TextBox ID="txtDescription" runat="server" />
            <asp:Button ID="btnUpload" runat="server" Text="העלה" OnClick="UploadFile" />
        </asp:Panel>
        <asp:Repeater ID="FileList" runat="server" OnItemCommand="OnFileListCommand">
            <ItemTemplate>
                <div class="file">
                    <a href='<%# ResolveUrl((string)Eval("FileUrl")) %>'><%# Eval("FileName") %></a>
                    <span class="date"><%# Eval("UploadDate") %></span>
                    <asp:Label ID="lblDescription" runat="server" Text='<%# Eval("Description") %>' />
                    <asp:Panel ID="FileEditPanel" runat="server" Visible="false">
                        <asp:TextBox ID="txtDescriptionUpdate" runat="server" Text='<%# Eval("Description") %>' />
                        <asp:Button ID="btnUpdate" runat="server" Text="שמור" CommandName="Update" CommandArgument='<%# Eval("ID") %>' />
                        <asp:Button ID="btnCancel" runat="server" Text="ביטול" CommandName="Cancel" />
                    </asp:Panel>
                    <asp:Panel ID="CommandPanel" runat="server">
                        <asp:Button ID="btnEdit" runat="server" Text="עדכון" CommandName="Edit" />
                        <asp:Button ID="btnDelete" runat="server" Text="מחק" CommandName="Delete" CommandArgument='<%# Eval("ID") %>' />
                    </asp:Panel>
                </div>
            </ItemTemplate>
        </asp:Repeater>
    </ContentTemplate>
    <Triggers>
        <%-- The file input goes with a whole-page post: a partial post carries no file. --%>
        <asp:PostBackTrigger ControlID="btnUpload" />
    </Triggers>
</asp:UpdatePanel>
