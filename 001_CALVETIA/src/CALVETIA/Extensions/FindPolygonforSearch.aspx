<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.SearchPolygon" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Search polygons</title></head>
<body>
    <form id="Form1" runat="server">
        <input type="text" id="SelectedFilter1val" runat="server" />
        <input type="text" id="SelectedFilter2val" runat="server" />
        <input type="text" id="SelectedFilter3val" runat="server" />
    </form>
</body>
</html>
