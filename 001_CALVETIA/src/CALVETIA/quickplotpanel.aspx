<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.quickplotpanel" %>
<!DOCTYPE html>
<html>
<head><title>Quick Plot</title></head>
<body>
    <form id="quickPlotForm" method="post" action="">
        <input type="hidden" name="SESSION" value="<%= sessionId %>" />
        <input type="hidden" name="MAPNAME" value="<%= mapName %>" />
        <input type="hidden" name="LOCALE" value="<%= locale %>" />
        <input type="hidden" name="POPUP" value="<%= popup %>" />
        <input type="hidden" name="WIDTH" value="<%= clientWidth %>" />
        <input type="hidden" name="SCALE" value="<%= scale %>" />
        <input type="hidden" name="CENTERX" value="<%= centerX %>" />
        <input type="hidden" name="CENTERY" value="<%= centerY %>" />
        <input type="hidden" name="DPI" value="<%= dpi %>" />
        <input type="hidden" id="legend" name="LEGEND" value="<%= HttpUtility.HtmlAttributeEncode(legend) %>" />
    </form>
</body>
</html>
