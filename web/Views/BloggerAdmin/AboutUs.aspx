<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <h3>About this blog</h3>
    <table>
        <tr><th>Title</th><td><%: Model.Title %></td></tr>
        <tr><th>Subtitle</th><td><%: Model.SubTitle %></td></tr>
        <tr><th>Owner</th><td><%: Model.Author %></td></tr>
        <tr><th>Address</th><td><a href="<%: Model.RelativeLink %>"><%: HostInfo.Current.GetAbsoluteLink(Model.RelativeLink) %></a></td></tr>
        <tr><th>RSS</th><td><a href="<%: Model.RssLink %>"><%: Model.RssLink %></a></td></tr>
        <tr><th>MetaWeblog API</th><td><%: HostInfo.Current.GetAbsoluteLink("/MetaWeblogApi?BlogId=" + Model.Id) %> (blog id <%: Model.Id %>)</td></tr>
        <tr><th>Engine</th><td><%: HostInfo.Current.VersionInfo %></td></tr>
    </table>
</asp:Content>
