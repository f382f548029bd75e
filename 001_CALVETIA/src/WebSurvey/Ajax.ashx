<%@ WebHandler Language="C#" Class="WebSurvey.Ajax" %>
