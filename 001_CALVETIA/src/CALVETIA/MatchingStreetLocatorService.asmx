<%@ WebService Language="C#" Class="CALVETIA.MatchingStreetLocatorService" %>
