<%@ Page Language="C#" MasterPageFile="~/Views/BloggerAdmin/Admin.master" Inherits="System.Web.Mvc.ViewPage<Selvavex.Framework.Models.Blogger>" %>
<asp:Content ContentPlaceHolderID="AdminContent" runat="server">
    <h3>Columns</h3>
    <p>This blog has no columns.</p>
</asp:Content>
