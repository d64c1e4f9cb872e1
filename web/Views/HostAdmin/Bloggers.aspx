<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage<IList<Blogger>>" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>Blogs</h2>
    <p><a href="<%= Url.Content("~/HostAdmin.CreateBlogger") %>">Create a blog</a></p>
    <table>
        <tr><th>Id</th><th>Blog</th><th>Title</th><th>Owner</th><th>Posts</th><th>Comments</th></tr>
        <% foreach (var blogger in Model) { %>
        <tr>
            <td><%: blogger.Id %></td>
            <td><a href="<%: blogger.RelativeLink %>"><%: blogger.SubFolder %></a></td>
            <td><%: blogger.Title %></td>
            <td><%: blogger.Author %></td>
            <td><%: blogger.PostCount %></td>
            <td><%: blogger.CommentCount %></td>
        </tr>
        <% } %>
    </table>
</asp:Content>
