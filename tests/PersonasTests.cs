/*
 * xUnit tests that host the Web API in memory through HttpServer, so each request runs the whole
 * WebApiConfig pipeline without a listening port. Insertar and Consultar send the Insert POST and
 * the GetIdFiscal GET and parse each reply as JSON. Tests that write use fresh random ids, so rows
 * already in the shared table can't match them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using Xunit;

namespace peldeVio.Api.ConsultaIdentidad.Tests
{
    // Necesitan los stand-ins de stubs/ y RUC_API_URL (README).
    public class PersonasTests
    {
        /// <summary>
        /// Each call builds a new configuration and server. The trailing slash in BaseAddress makes
        /// relative paths such as Insert resolve to api/Personas/Insert; without it, Personas would
        /// be replaced.
        /// </summary>
        private static HttpClient Cliente()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/api/Personas/") };
        }

        private static JObject Insertar(string idFiscal, string nombre, string codigoPais)
        {
            var json = JsonConvert.SerializeObject(new { IdFiscal = idFiscal, Nombre = nombre, CodigoPais = codigoPais });
            // The reply is parsed whatever its status code, because nothing checks success first.
            return JObject.Parse(Cliente().PostAsync("Insert", new StringContent(json)).Result.Content.ReadAsStringAsync().Result);
        }

        private static JObject Consultar(string idFiscal)
        {
            // GetStringAsync throws on a non-success status, so a failed lookup surfaces as an
            // exception from .Result, not as JSON.
            return JObject.Parse(Cliente().GetStringAsync("GetIdFiscal?IdFiscal=" + idFiscal).Result);
        }

        // 12 caracteres: no es un RUC y cabe en IdFiscal nvarchar(20)
        private static string NuevoIdFiscal()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        [Fact]
        public async Task InsertConCuerpoQueNoEsJsonRespondeEstatusFalseConCors()
        {
            var peticion = new HttpRequestMessage(HttpMethod.Post, "Insert") { Content = new StringContent("not json") };
            // The Origin header is what makes Web API's CORS handling add
            // Access-Control-Allow-Origin; a request without one gets no CORS headers.
            peticion.Headers.Add("Origin", "http://otro.example");
            var respuesta = await Cliente().SendAsync(peticion);
            var retorno = JObject.Parse(await respuesta.Content.ReadAsStringAsync());
            Assert.False((bool)retorno["Estatus"]);
            Assert.StartsWith("Unexpected character", (string)retorno["Mensaje"]);
            Assert.Equal("*", respuesta.Headers.GetValues("Access-Control-Allow-Origin").Single());
        }

        [Fact]
        public void InsertGuardaUnaVezPorIdFiscalYGetIdFiscalLaLee()
        {
            string primera = NuevoIdFiscal(), segunda = NuevoIdFiscal();
            Assert.True((bool)Insertar(primera, "Ana Pérez", "es-ES")["Estatus"]);
            Assert.True((bool)Insertar(segunda, "Luis Gómez", "es-MX")["Estatus"]);
            // A repeated IdFiscal still reports success, and the check below that the name is
            // still Ana Pérez shows that the second insert stored nothing.
            Assert.True((bool)Insertar(primera, "Otro", "es-ES")["Estatus"]);

            var persona = Consultar(primera);
            var otra = Consultar(segunda);
            Assert.Equal("Ana Pérez es-ES", persona["Nombre"] + " " + persona["CodigoPais"]);
            Assert.Equal("Luis Gómez es-MX", otra["Nombre"] + " " + otra["CodigoPais"]);
            Assert.True((int)persona["Id"] > 0 && (int)otra["Id"] > 0 && (int)persona["Id"] != (int)otra["Id"]);
        }

        [Fact]
        public void InsertSinIdFiscalRespondeElErrorDeLaBase()
        {
            // A null IdFiscal leaves @IdFiscal without a value, and the test expects the
            // database's own error text to come back in Mensaje.
            var retorno = Insertar(null, "Ana Pérez", "es-ES");
            Assert.False((bool)retorno["Estatus"]);
            Assert.Contains("expects the parameter '@IdFiscal', which was not supplied.", (string)retorno["Mensaje"]);
        }

        [Fact]
        public void GetIdFiscalConRucPideAlServicioDeRuc()
        {
            var persona = Consultar("20100070970");
            Assert.Equal("ANDINA DE ALIMENTOS S.A.C.|AV. LOS PINOS 123 - MIRAFLORES - LIMA - LIMA|150122|ACTIVO|HABIDO|es-PE",
                string.Join("|", new[] { "Nombre", "DireccionFiscal", "Ubigeo", "Estado", "Condicion", "CodigoPais" }.Select(campo => persona[campo])));
            // una entidad sin dirección ni ubigeo
            var incompleta = Consultar("20600000001");
            // A field the entity lacks prints as empty text, so the missing Ubigeo leaves two
            // pipes in a row.
            Assert.Equal("MINERA CASTILLA S.A.||HABIDO", incompleta["Nombre"] + "|" + incompleta["Ubigeo"] + "|" + incompleta["Condicion"]);
        }

        [Fact]
        public void GetIdFiscalDesconocidoRespondePersonaVacia()
        {
            // One id is random hex, which is not a RUC, and the other is an 11-digit RUC that the
            // lookup doesn't know. Both must give a Personas with every field at its default.
            foreach (var idFiscal in new[] { NuevoIdFiscal(), "20999999999" })
            {
                // The JSON strings are compared, so property order and every value must match.
                Assert.Equal(JObject.FromObject(new Models.Personas.Personas()).ToString(), Consultar(idFiscal).ToString());
            }
        }
    }
}
