<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Login</h2>
    <%= Html.ValidationSummary() %>
    <% using (Html.BeginForm("Login", "Members", new { returnUrl = Request.QueryString["ReturnUrl"] })) { %>
        <%= Html.AntiForgeryToken("Selvavex.MVC") %>
        <p><label for="username">Username</label> <%= Html.TextBox("username") %></p>
        <p><label for="password">Password</label> <%= Html.Password("password") %></p>
        <p><%= Html.CheckBox("rememberMe") %> <label for="rememberMe">Remember me</label></p>
        <p><input type="submit" value="Login" /></p>
    <% } %>
</asp:Content>
