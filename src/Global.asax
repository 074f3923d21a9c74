<%@ Application Codebehind="Global.asax.cs" Inherits="AgvWebApi.MvcApplication" Language="C#" %>
