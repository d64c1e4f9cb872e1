<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <% var user = System.Web.Security.Membership.GetUser(); %>
    <h2>Profile</h2>
    <p>User name: <%: user.UserName %></p>
    <p>Email: <%: user.Email %></p>
    <p>Member since: <%: user.CreationDate.ToString("yyyy-MM-dd") %></p>
    <div id="tabs-4">Windows Live ID</div>
</asp:Content>
