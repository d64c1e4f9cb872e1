<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <% var post = ViewData["Post"] as Post;
       var postTags = post != null && !string.IsNullOrEmpty(post.Id) ? post.Tags.Select(t => t.Id).ToList() : new List<string>(); %>
    <h3><%: post != null && !string.IsNullOrEmpty(post.Id) || !string.IsNullOrEmpty(Request.Form["Post.Id"]) ? "Edit post" : "New post" %></h3>
    <%= Html.ValidationSummary() %>
    <% using (Html.BeginForm()) { %>
        <%= Html.AntiForgeryToken("Selvavex.MVC") %>
        <%= Html.Hidden("Post.Id") %>
        <p><label for="Post_Title">Title</label><br /><%= Html.TextBox("Post.Title", null, new { size = 80 }) %></p>
        <p><label for="Post_Content">Text</label><br /><%= Html.TextArea("Post.Content", new { rows = 20, cols = 80 }) %></p>
        <p><label for="Post_Description">Description</label><br /><%= Html.TextArea("Post.Description", new { rows = 3, cols = 80 }) %></p>
        <p><label for="Post_Slug">Slug</label> <%= Html.TextBox("Post.Slug") %></p>
        <p>Tags:
        <% foreach (var tag in Model.Tags) { %>
            <label><%= Html.CheckBox(tag.Title, post == null ? (Request.Form[tag.Title] ?? "").StartsWith("true") : postTags.Contains(tag.Id)) %> <%: tag.Title %></label>
        <% } %>
        </p>
        <p>
            <label><%= Html.CheckBox("Post.IsActive") %> Published</label>
            <label><%= Html.CheckBox("Post.DisplayComments") %> Display comments</label>
            <label><%= Html.CheckBox("Post.CommentsClosed") %> Comments closed</label>
            <label><%= Html.CheckBox("Post.SyndicateDescriptionOnly") %> Syndicate description only</label>
        </p>
        <p><input type="submit" value="Save" /></p>
    <% } %>
</asp:Content>
