<%@ Page Language="C#" Inherits="Selvavex.Framework.Views.BlogViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>栏目: <%: ViewContext.RouteData.Values["url"] %></h2>
</asp:Content>
