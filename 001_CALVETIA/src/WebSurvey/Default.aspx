<%@ Page Language="C#" AutoEventWireup="true" Inherits="WebSurvey.Default" %>
<!DOCTYPE html>
<html>
<head><title>Survey</title></head>
<body></body>
</html>
