<%@ Application Codebehind="Global.asax.cs" Inherits="PABHtml.WebApiApplication" Language="C#" %>
