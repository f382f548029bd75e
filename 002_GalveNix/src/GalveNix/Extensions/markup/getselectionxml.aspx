<%@ Page Language="C#" AutoEventWireup="true" Inherits="GalveNix.Extensions.markup.getselectionxml" %>
