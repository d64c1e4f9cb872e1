<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <% var posts = (IPageableList<Post>)ViewData["Posts"]; %>
    <h3>Posts (<%: posts.TotalItemCount %>)</h3>
    <% if (!string.IsNullOrEmpty(Request.QueryString["TagId"])) { %>
        <p>Tag: <%: Model.Tags.Where(t => t.Id == Request.QueryString["TagId"]).Select(t => t.Title).FirstOrDefault() %>
        <a href="<%: Model.AdminPostsLink %>">All posts</a></p>
    <% } %>
    <table>
        <tr><th>Title</th><th>Date</th><th>Active</th><th>Views</th><th>Comments</th><th></th></tr>
        <% foreach (var post in posts) { %>
        <tr>
            <td><a href="<%: post.RelativeLink %>"><%: post.Title %></a></td>
            <td><%: post.DateCreated.ToString("yyyy-MM-dd HH:mm") %></td>
            <td><%: post.IsActive ? "yes" : "no" %></td>
            <td><%: post.PageViewCount %></td>
            <td><%: post.FeedbackCount %></td>
            <td><a href="<%: post.EditPostLink %>">Edit</a>
                <form method="post" action="<%: post.DeletePostLink %>"><%= Html.AntiForgeryToken("Selvavex.MVC") %><input type="submit" value="Delete" onclick="return confirm('Delete this post?')" /></form></td>
        </tr>
        <% } %>
    </table>
    <%= Html.Pager(posts, "pager", "Previous", "Next") %>
</asp:Content>
