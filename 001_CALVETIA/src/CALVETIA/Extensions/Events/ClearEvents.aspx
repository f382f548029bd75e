<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.Events.ClearEvents" %>
<!DOCTYPE html>
<html>
<head><title>Clear events</title></head>
<body>
    <form id="form1" runat="server">
        <asp:Button ID="Button1" runat="server" Text="Clear" OnClick="Button1_Click" />
        <div id="diverr" runat="server"></div>
    </form>
</body>
</html>
