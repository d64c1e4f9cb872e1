<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <h3>Tags</h3>
    <table>
        <tr><th>Tag</th><th>Posts</th><th></th></tr>
        <% foreach (var tag in Model.Tags) { %>
        <tr>
            <td><a href="<%: Model.AdminPostsLink %>?TagId=<%: tag.Id %>"><%: tag.Title %></a></td>
            <td><%: tag.Count %></td>
            <td><form method="post" action="<%: tag.DeleteTagLink %>"><%= Html.AntiForgeryToken("Selvavex.MVC") %><input type="submit" value="Delete" onclick="return confirm('Delete this tag?')" /></form></td>
        </tr>
        <% } %>
    </table>
</asp:Content>
