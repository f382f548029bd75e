<%@ Page Language="C#" AutoEventWireup="true" Inherits="filter_classes_CreateGeometry" %>
