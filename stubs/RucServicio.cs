/*
 * Answers lookups from ruc.json, read once at start, by exact string match on ruc.
 */
#:sdk Microsoft.NET.Sdk.Web
#:property PublishAot=false
// Stand-in for the RUC service (ruc.com.pe, not reachable here), run with `dotnet run stubs/RucServicio.cs`:
// POST http://127.0.0.1:8081/api/beta/ruc with {"ruc": ...} looks the RUC up in stubs/ruc.json beside it.
using System.Text.Json.Nodes;

var empresas = JsonNode.Parse(File.ReadAllText(Path.Combine((string)AppContext.GetData("EntryPointFileDirectoryPath")!, "ruc.json")))!.AsArray();
var app = WebApplication.Create(args);
app.MapPost("/api/beta/ruc", (JsonObject consulta) =>
    empresas.FirstOrDefault(empresa => (string?)empresa!["ruc"] == (string?)consulta["ruc"]) is JsonNode entidad
        ? Results.Json(new { success = true, entity = entidad })
        : Results.Json(new { success = false, message = "No se encontró el RUC" }));
app.Run("http://127.0.0.1:8081");
