<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix.Extensions.findlocation.findlocationM" %>
<!DOCTYPE html>
<html>
<head><title>איתור מיקום</title>
    <script type="text/javascript">
        function zoomzfd() { }
    </script>
</head>
<body dir="rtl">
    <form id="locationForm" runat="server">
        <input type="hidden" name="SESSION" value="<%= mgSessionId %>" />
        <input type="hidden" name="MAP" value="<%= mgMap %>" />
        <input type="hidden" id="px1" runat="server" />
        <input type="hidden" id="py1" runat="server" />
        X: <input type="text" id="Xcoord" runat="server" />
        Y: <input type="text" id="Ycoord" runat="server" />
        <input type="text" id="kanam" runat="server" />
        <asp:Button ID="Button2" runat="server" Text="הצג" OnClick="Button2_Click" />
        <asp:Button ID="Button3" runat="server" Text="נקה" OnClick="Button3_Click" />
        <div id="targetsnewTitle" runat="server"></div>
        <div id="targetsnew" runat="server"></div>
        <div id="targetsoldTitle" runat="server"></div>
        <div id="targetsold" runat="server"></div>
        <div id="diverr" runat="server"></div>
    </form>
</body>
</html>
