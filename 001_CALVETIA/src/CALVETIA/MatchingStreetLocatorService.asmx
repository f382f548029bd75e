<%@ WebService Language="C#" Class="CALVETIA.srv" %>
