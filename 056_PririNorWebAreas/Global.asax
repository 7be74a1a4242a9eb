<%@ Application Codebehind="src/Added/App_Start/MvcApplication.cs" Inherits="PririNor.Web.MvcApplication" Language="C#" %>
