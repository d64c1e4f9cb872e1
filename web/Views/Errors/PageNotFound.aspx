<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2><%: ViewData["Title"] %></h2>
    <p><a href="<%= Url.Content("~/") %>">返回首页</a></p>
</asp:Content>
