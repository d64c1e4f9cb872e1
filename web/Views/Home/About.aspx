<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2><%: ViewData["Title"] %></h2>
    <p><%: HostInfo.Current.Description %></p>
    <p>这里的每个博客都有自己的地址、文章、标签、留言和 RSS 订阅，也可以用支持 MetaWeblog API 的客户端写作。</p>
</asp:Content>
