<%@ Page Language="C#" AutoEventWireup="true" Inherits="CALVETIA.Extensions.SearchInBlock.Cascade" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title><%= AppName %></title>
    <script type="text/javascript">
        function CellClicked(xml) { try { parent.parent.SetSelectionXML(xml); } catch (e) { } }
        // The street level: the street locator service, with the page's own keys; the streets are those of SearchFld2.
        function CallStreetLocator(method, args, done) {
            var body = { City: document.getElementById("txtCities").value,
                KeyLayer1: <%= HttpUtility.JavaScriptStringEncode(GetfieldSession_viewState(KeyLayer1), true) %>,
                SearchFld1: <%= HttpUtility.JavaScriptStringEncode(GetfieldSession_viewState(SearchFld2), true) %>,
                KeySession: <%= HttpUtility.JavaScriptStringEncode(GetfieldSession_viewState(KeySession), true) %>,
                KeyMapName: <%= HttpUtility.JavaScriptStringEncode(GetfieldSession_viewState(KeyMapName), true) %>,
                KeyACProperty: <%= HttpUtility.JavaScriptStringEncode(GetfieldSession_viewState(KeyACProperty), true) %> };
            for (var name in args) body[name] = args[name];
            var request = new XMLHttpRequest();
            request.open("POST", "<%= ResolveUrl("~/MatchingStreetLocatorService.asmx/") %>" + method);
            request.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            request.onload = function () { if (request.status == 200) done(JSON.parse(request.responseText).d); };
            request.send(JSON.stringify(body));
        }
        function CityChosen() {
            CallStreetLocator("GetStreetListByCity", {}, function (answer) {
                var streets = document.getElementById("txtStreets");
                streets.options.length = 0;
                streets.options.add(new Option("", ""));
                for (var i = 0; i < answer.streetlist.length; i++) streets.options.add(new Option(answer.streetlist[i].val, answer.streetlist[i].key));
            });
        }
        function StreetChosen() {
            CallStreetLocator("selectStreetPoints", { street: document.getElementById("txtStreets").value }, CellClicked);
        }
    </script>
</head>
<body onload="CityChosen()">
    <form id="form1" runat="server">
        <select id="txtCities" runat="server" onchange="CityChosen()"></select>
        <select id="txtStreets" runat="server" onchange="StreetChosen()"></select>
        <div id="selectedStreets" runat="server"></div>
        <asp:Button ID="btnSearch" runat="server" Text="חפש" OnClick="SearchMulti" />
        <asp:Panel ID="_ErrorMessage" runat="server"></asp:Panel>
        <asp:Panel ID="ResultPanelTitle" runat="server"><asp:Literal ID="litResultPanelTitle" runat="server" /></asp:Panel>
        <asp:Panel ID="ResultPanel" runat="server" Visible="false"><asp:Literal ID="ResultContainer" runat="server" /></asp:Panel>
        <asp:Panel ID="SelectedPanel" runat="server"><asp:Literal ID="SelectedContainer" runat="server" /></asp:Panel>
    </form>
</body>
</html>
