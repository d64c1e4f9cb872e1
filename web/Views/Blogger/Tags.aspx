<%@ Page Language="C#" Inherits="Selvavex.Framework.Views.BlogViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2><%: ViewData["Title"] %></h2>
    <% Html.RenderPartial("Posts", ViewData["Posts"]); %>
</asp:Content>
