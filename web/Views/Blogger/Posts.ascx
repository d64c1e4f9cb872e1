<%@ Control Language="C#" Inherits="System.Web.Mvc.ViewUserControl<IPageableList<Post>>" %>
<% foreach (var post in Model) { %>
<div class="post">
    <h2><a href="<%: post.RelativeLink %>"><%: post.Title %></a></h2>
    <p><%: post.Author %> <%: post.DateCreated.ToString("yyyy-MM-dd HH:mm") %></p>
    <div><%= post.Content %></div>
</div>
<% } %>
<%= Html.Pager(Model, "pager", "上一页", "下一页") %>
