<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <% var user = System.Web.Security.Membership.GetUser(); %>
    <h2><%: user.UserName %></h2>
    <p><%: user.Email %></p>
    <p><a href="<%= Url.Content("~/My.Profile") %>">Profile</a></p>
</asp:Content>
