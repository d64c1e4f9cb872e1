<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <h3>Links</h3>
    <% var groups = Model.Links; %>
    <% if (groups.Count == 0) { %><p>No links.</p><% } %>
    <% foreach (var group in groups) { %>
        <h4><%: group.Title %><%: group.IsActive ? "" : " (hidden)" %></h4>
        <ul>
            <% foreach (var link in group.All ?? new List<Selvavex.Framework.Models.Helper.RelatedLink>()) { %>
            <li><a href="<%: link.Url %>"><%: link.Title %></a></li>
            <% } %>
        </ul>
    <% } %>
</asp:Content>
