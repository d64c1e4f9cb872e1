<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Create a blog</h2>
    <p><a href="<%= Url.Content("~/HostAdmin.Bloggers") %>">Blogs</a></p>
    <% using (Html.BeginForm()) { %>
        <%= Html.AntiForgeryToken("Selvavex.MVC") %>
        <p><label for="SubFolder">Sub-folder</label> <%= Html.TextBox("SubFolder") %></p>
        <p><label for="Ownername">Owner's user name</label> <%= Html.TextBox("Ownername") %></p>
        <p><input type="submit" value="Create" /></p>
    <% } %>
</asp:Content>
