<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Install</h2>
    <p>Installs the database and creates the host administrator.</p>
    <%= Html.ValidationSummary() %>
    <% using (Html.BeginForm()) { %>
        <%= Html.AntiForgeryToken("Selvavex.MVC") %>
        <p><label for="username">Username</label> <%= Html.TextBox("username") %></p>
        <p><label for="email">Email</label> <%= Html.TextBox("email") %></p>
        <p><label for="password">Password</label> <%= Html.Password("password") %></p>
        <p><label for="confirmPassword">Confirm password</label> <%= Html.Password("confirmPassword") %></p>
        <p><input type="submit" value="Install" /></p>
    <% } %>
</asp:Content>
