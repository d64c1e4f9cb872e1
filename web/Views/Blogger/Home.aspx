<%@ Page Language="C#" Inherits="Selvavex.Framework.Views.BlogViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <% Html.RenderPartial("Posts", ViewData["Posts"]); %>
</asp:Content>
