<%@ Application Inherits="GalveNix.Global" Language="C#" %>
