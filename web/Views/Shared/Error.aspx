<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage<System.Web.Mvc.HandleErrorInfo>" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Error</h2>
    <p>Sorry, an error occurred while processing your request.</p>
</asp:Content>
