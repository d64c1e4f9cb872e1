<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <h3>Settings</h3>
    <% if (Request.HttpMethod == "POST") { %><p>Saved.</p><% } %>
    <% using (Html.BeginForm()) { %>
        <%= Html.AntiForgeryToken("Selvavex.MVC") %>
        <p><label for="Blogger_Title">Title</label><br /><%= Html.TextBox("Blogger.Title", Model.Title, new { size = 60 }) %></p>
        <p><label for="Blogger_SubTitle">Subtitle</label><br /><%= Html.TextBox("Blogger.SubTitle", Model.SubTitle, new { size = 60 }) %></p>
        <p><label for="Blogger_News">News</label><br /><%= Html.TextArea("Blogger.News", Model.News, 5, 60, null) %></p>
        <p><label for="Blogger_PageSize">Posts a page</label> <%= Html.TextBox("Blogger.PageSize", Model.PageSize, new { size = 4 }) %></p>
        <p><label for="Blogger_TimeZoneId">Time zone (hours from UTC)</label> <%= Html.TextBox("Blogger.TimeZoneId", Model.TimeZoneId, new { size = 4 }) %></p>
        <p><label for="SkinName">Skin</label>
            <%= Html.DropDownList("SkinName", new SelectList(Selvavex.Framework.SkinManager.SkinManager.Templates, "Name", "Name", Model.Skin == null ? null : Model.Skin.Name)) %></p>
        <p>
            <label><%= Html.CheckBox("Blogger.IsActive", Model.IsActive) %> Blog is active</label><br />
            <label><%= Html.CheckBox("Blogger.IsAggregated", Model.IsAggregated) %> Listed on the host's home page</label><br />
            <label><%= Html.CheckBox("Blogger.CommentsEnabled", Model.CommentsEnabled) %> Comments enabled</label><br />
            <label><%= Html.CheckBox("Blogger.AnonymousCommentsEnabled", Model.AnonymousCommentsEnabled) %> Anonymous comments enabled</label><br />
            <label><%= Html.CheckBox("Blogger.CommentModerationEnabled", Model.CommentModerationEnabled) %> Comment moderation</label><br />
            <label><%= Html.CheckBox("Blogger.CommentNotificationEnabled", Model.CommentNotificationEnabled) %> Mail me new comments</label><br />
            <label><%= Html.CheckBox("Blogger.TrackBacksEnabled", Model.TrackBacksEnabled) %> Trackbacks enabled</label><br />
            <label><%= Html.CheckBox("Blogger.EnableServiceAccess", Model.EnableServiceAccess) %> MetaWeblog API enabled</label><br />
            <label><%= Html.CheckBox("Blogger.AutoFriendlyUrlEnabled", Model.AutoFriendlyUrlEnabled) %> Friendly URLs</label><br />
            <label><%= Html.CheckBox("Blogger.ShowAuthorEmailAddressinRss", Model.ShowAuthorEmailAddressinRss) %> Show the author's e-mail address in RSS</label>
        </p>
        <p><label for="Blogger_CustomMetaTags">Custom meta tags</label><br /><%= Html.TextArea("Blogger.CustomMetaTags", Model.CustomMetaTags, 4, 60, null) %></p>
        <p><label for="Blogger_CustomCssText">Custom CSS</label><br /><%= Html.TextArea("Blogger.CustomCssText", Model.CustomCssText, 6, 60, null) %></p>
        <p><label for="Blogger_TrackingCode">Tracking code</label><br /><%= Html.TextArea("Blogger.TrackingCode", Model.TrackingCode, 4, 60, null) %></p>
        <p><input type="submit" value="Save" /></p>
    <% } %>
</asp:Content>
