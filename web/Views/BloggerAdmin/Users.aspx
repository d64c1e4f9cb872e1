<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<%@ Import Namespace="Selvavex.Framework.Memberships" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <h3>Users</h3>
    <h4>Administrators</h4>
    <ul>
        <% foreach (var name in Model.GetAdministrators()) { %><li><%: name %></li><% } %>
    </ul>
    <h4>Authors</h4>
    <ul>
        <% foreach (var name in Model.GetAuthors()) { %><li><%: name %></li><% } %>
    </ul>
</asp:Content>
