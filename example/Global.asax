<%@ Application Inherits="Prinerio.Storefront.Example.MvcApplication" Language="C#" %>
