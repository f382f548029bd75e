<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix.printablepageui" %>
<!DOCTYPE html>
<html>
<head><title><%= HttpUtility.HtmlEncode(title) %></title>
    <script type="text/javascript">
        var legendInfo = <%= getGetLegendInfo == "" ? "[]" : getGetLegendInfo %>;
        var printSettings = { mapName: "<%= mapName %>", session: "<%= sessionId %>", scale: "<%= scale %>", centerX: "<%= centerX %>", centerY: "<%= centerY %>", dpi: "<%= dpi %>",
            paperSize: <%= prSize %>, paperScale: "<%= prScale %>", orientation: "<%= prOrientation %>", isTitle: <%= isTitle %>, isLegend: <%= isLegend %>,
            isArrow: <%= isArrow %>, isFrame: <%= isFrame %>, isMinimap: <%= isMinimap %>, isLogo: <%= isLogo %> };
    </script>
</head>
<body dir="rtl">
    <form id="form1" runat="server">
        <h1><%= HttpUtility.HtmlEncode(TitleName) %></h1>
    </form>
</body>
</html>
