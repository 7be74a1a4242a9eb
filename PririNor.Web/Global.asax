<%@ Application Codebehind="src/App_Start/MvcApplication.cs" Inherits="PririNor.Web.MvcApplication" Language="C#" %>
