<%@ Page Language="C#" Inherits="MelteTro.API.IntranetPingPage" %>
