<%@ Application Inherits="Selvavex.Framework.SelvavexApplication" Language="C#" %>
