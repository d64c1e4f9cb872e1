<%@ Page Language="C#" Inherits="Selvavex.Framework.Views.BlogViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>联系 <%: Model.Author %></h2>
    <p><a href="<%: Model.RelativeLink %>"><%: Model.Title %></a></p>
</asp:Content>
