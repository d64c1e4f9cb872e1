<%@ Page Language="C#" ContentType="text/javascript" Inherits="Selvavex.Framework.Views.BlogViewPage" %>
var blogger = { id: "<%= HttpUtility.JavaScriptStringEncode(Model.Id) %>", subFolder: "<%= HttpUtility.JavaScriptStringEncode(Model.SubFolder) %>", link: "<%= HttpUtility.JavaScriptStringEncode(Model.RelativeLink) %>" };
