<%@ Application Inherits="CALVETIA.Global" Language="C#" %>
