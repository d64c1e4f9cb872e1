<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Change password</h2>
    <p>New passwords are at least <%: ViewData["PasswordLength"] %> characters long.</p>
    <%= Html.ValidationSummary() %>
    <% using (Html.BeginForm()) { %>
        <p><label for="currentPassword">Current password</label> <%= Html.Password("currentPassword") %></p>
        <p><label for="newPassword">New password</label> <%= Html.Password("newPassword") %></p>
        <p><label for="confirmPassword">Confirm new password</label> <%= Html.Password("confirmPassword") %></p>
        <p><input type="submit" value="Change password" /></p>
    <% } %>
</asp:Content>
