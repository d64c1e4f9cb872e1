<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <% var comments = (IPageableList<Comment>)ViewData["Comments"]; %>
    <h3>Comments (<%: comments.TotalItemCount %>)</h3>
    <table>
        <tr><th>Title</th><th>Author</th><th>Text</th><th>Date</th><th>Active</th><th></th></tr>
        <% foreach (var comment in comments) { %>
        <tr>
            <td><a href="<%: comment.RelativeLink %>"><%: comment.Title %></a></td>
            <td><%: comment.Author %></td>
            <td><%: comment.Content %></td>
            <td><%: comment.DateCreated.ToString("yyyy-MM-dd HH:mm") %></td>
            <td><%: comment.IsActive ? "yes" : "no" %></td>
            <td><form method="post" action="<%: comment.DeleteCommentLink %>"><%= Html.AntiForgeryToken("Selvavex.MVC") %><input type="submit" value="Delete" onclick="return confirm('Delete this comment?')" /></form></td>
        </tr>
        <% } %>
    </table>
    <%= Html.Pager(comments, "pager", "Previous", "Next") %>
</asp:Content>
