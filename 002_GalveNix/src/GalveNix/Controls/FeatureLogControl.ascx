<%@ Control Language="C#" AutoEventWireup="true" Inherits="WebUI.Controls.FeatureLogControl" %>
<div class="featureLog">
    <h4><%= Title %></h4>
    <asp:Repeater ID="LogRepeater" runat="server" OnItemDataBound="OnLogItemDataBound">
        <ItemTemplate>
            <table class="logEntry">
                <asp:Repeater ID="LogItem" runat="server">
                    <ItemTemplate>
                        <tr><td><%# Eval("Key") %></td><td><%# Eval("Value") %></td></tr>
                    </ItemTemplate>
                </asp:Repeater>
            </table>
        </ItemTemplate>
    </asp:Repeater>
</div>
