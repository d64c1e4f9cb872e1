<%@ Page Title="" Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <% var posts = (IPageableList<Post>)ViewData["Posts"]; %>
    <h2>Recent posts</h2>
    <% foreach (var post in posts) { %>
    <div class="post">
        <h3><a href="<%: post.RelativeLink %>"><%: post.Title %></a></h3>
        <p><%: post.Author %> <%: post.DateCreated.ToString("yyyy-MM-dd HH:mm") %></p>
        <div><%= post.Content %></div>
    </div>
    <% } %>
    <%= Html.Pager(posts, "pager", "上一页", "下一页") %>
    <p><a href="<%= Url.Content("~/mainfeed.xml") %>">RSS</a></p>
</asp:Content>
