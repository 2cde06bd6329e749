<%@ Application Language="C#" Inherits="peldeVio.Api.ConsultaIdentidad.WebApiApplication" %>
