<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.markup.getselectionxml" %>
