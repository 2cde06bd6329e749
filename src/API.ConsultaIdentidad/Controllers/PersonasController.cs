/*
 * Exposes person lookup and insert endpoints over HTTP and passes each call straight to the
 * repository. Insert failures come back as a Retornos object with Estatus false, not as an HTTP
 * error status.
 */
using peldeVio.Api.ConsultaIdentidad.Models.Personas;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Web.Http;

namespace peldeVio.Api.ConsultaIdentidad.Controllers
{
    public class PersonasController : ApiController
    {
        /// <summary>
        /// Web API creates a new controller for each request, so each request gets its own
        /// repository.
        /// </summary>
        private IPersonasRepositorio Repository = new PersonasRepositorio();

        /// <summary>
        /// Consulta la información referente a una Persona
        /// </summary>
        /// <param name="IdFiscal">Identificación Fiscal del País correspondiente</param>
        /// <returns>Retorna la información referente a una Identificación Fiscal, la API siempre retornará un valor</returns>
        [Route("api/Personas/GetIdFiscal")]
        [HttpGet]
        public Personas GetPersonaIdFiscal(string IdFiscal)
        {
            // IdFiscal is bound from the query string. When nothing is found, the repository
            // returns a Personas with unset fields rather than null.
            return Repository.GetPersonaIdFiscal(IdFiscal);
        }

        /// <summary>
        /// Este método inserta la RUC a la base de datos y evita la repetición de RUC.
        /// </summary>
        /// <param name="json">Información del RUC a Insertar</param>
        /// <returns>Retorna True o False dependiendo de la inserción</returns>
        [Route("api/Personas/Insert")]
        [HttpPost]
        public Retornos InsertPersonas(HttpRequestMessage json)
        {
            Retornos rst;
            try
            {
                // The body is read synchronously and must be a JSON object. Invalid JSON or a JSON
                // array throws here and is handled by the catch below.
                JObject cuerpo = JObject.Parse(json.Content.ReadAsStringAsync().Result);
                Personas persona = JsonConvert.DeserializeObject<Personas>(cuerpo.ToString());

                rst = Repository.InsertPersonas(persona);
            }
            catch (Exception ex)
            {
                // Any exception becomes a failed result carrying the exception message, so the
                // client always receives a Retornos.
                rst = new Retornos()
                {
                    Estatus = false,
                    Mensaje = ex.Message
                };
            }

            return rst;
        }


    }
}
