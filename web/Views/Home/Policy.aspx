<%@ Page Language="C#" MasterPageFile="~/Views/Shared/Site.master" Inherits="System.Web.Mvc.ViewPage" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <h2>使用条款</h2>
    <p>博客的文章和留言由各自的作者负责。留言时填写的名字、Email 和网址会和留言一起保存，Email 不会公开显示。</p>
</asp:Content>
