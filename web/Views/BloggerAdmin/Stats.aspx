<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <h3>Stats</h3>
    <table>
        <tr><th>Posts</th><td id="PostCount"><%: Model.PostCount %></td></tr>
        <tr><th>Comments</th><td id="CommentCount"><%: Model.CommentCount %></td></tr>
        <tr><th>Trackbacks</th><td id="PingTrackCount"><%: Model.PingTrackCount %></td></tr>
        <tr><th>Tags</th><td id="TagCount"><%: Model.Tags.Count %></td></tr>
        <tr><th>Last updated</th><td><%: Model.DateModified.ToString("yyyy-MM-dd HH:mm") %></td></tr>
    </table>
</asp:Content>
