<%@ Page Language="C#" Inherits="Selvavex.Framework.Views.BlogViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <% var post = (Post)ViewData["Post"]; %>
    <div class="post">
        <h2><a href="<%: post.RelativeLink %>"><%: post.Title %></a></h2>
        <p><%: post.Author %> <%: post.DateCreated.ToString("yyyy-MM-dd HH:mm") %> 阅读(<%: post.PageViewCount %>) 聚合(<%: post.AggViewCount %>) 留言(<%: post.FeedbackCount %>)</p>
        <div><%= post.Content %></div>
        <p>标签:
        <% foreach (var tag in post.Tags) { %>
            <a href="<%: tag.RelativeLink %>"><%: tag.Title %></a>
        <% } %>
        </p>
    </div>
    <h3>留言</h3>
    <% foreach (var comment in post.GetComments()) { %>
    <div class="comment" id="<%: comment.Id %>">
        <h4><%: comment.Title %></h4>
        <p><%: comment.Author %> <%: comment.DateCreated.ToString("yyyy-MM-dd HH:mm") %></p>
        <div><%= comment.Content %></div>
    </div>
    <% } %>
    <%= Html.ValidationSummary() %>
    <form method="post" action="<%: post.RelativeLink %>">
        <%= Html.AntiForgeryToken("Selvavex.MVC") %>
        <p><label for="Comment_Title">标题</label> <%= Html.TextBox("Comment.Title") %></p>
        <p><label for="Comment_Author">名字</label> <%= Html.TextBox("Comment.Author") %></p>
        <p><label for="Comment_Email">Email</label> <%= Html.TextBox("Comment.Email") %></p>
        <p><label for="Comment_SourceUrl">网址</label> <%= Html.TextBox("Comment.SourceUrl") %></p>
        <p><label for="Comment_Content">内容</label> <%= Html.TextArea("Comment.Content") %></p>
        <p><input type="submit" value="发表" /></p>
    </form>
</asp:Content>
