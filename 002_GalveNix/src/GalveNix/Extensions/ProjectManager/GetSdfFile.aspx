<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix.Extensions.ProjectManager.GetSdfFile" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>SDF</title></head>
<body>
    <form id="form1" runat="server"></form>
</body>
</html>
