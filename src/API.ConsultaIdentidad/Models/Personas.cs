/*
 * Holds the person record and its repository. A lookup gets a person either from an external REST
 * service or from the INTIdentidadPersonas table, and an insert adds new rows to that table. The
 * length of the trimmed fiscal id decides which source a lookup uses. A result from the service is
 * only mapped, never written to the database. Each database method opens its own connection from
 * modConexion.Conexion() on every call.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Data;
using System.Data.SqlClient;

namespace peldeVio.Api.ConsultaIdentidad.Models.Personas
{
    /// <summary>
    /// Filled from the web service, the database or a request body. Id is set only by the database
    /// lookup.
    /// </summary>
    public class Personas
    {
        public int Id { get; set; }
        public string IdFiscal { get; set; }
        public string Nombre { get; set; }
        public string CodigoPais { get; set; }
        public string DireccionFiscal { get; set; }
        public string Ubigeo { get; set; }
        public string Estado { get; set; }
        public string Condicion { get; set; }
    }

    public class PersonasRepositorio : IPersonasRepositorio
    {
        public Personas GetPersonaIdFiscal(string IdFiscal)
        {
            Personas objPer = new Personas();

            // Example: " 20123456789 " trims to 11 characters and goes to the web service, while
            // an 8-character id goes to the database instead. A null IdFiscal throws here before
            // either lookup runs.
            if (IdFiscal.Trim().Length == 11)
            {
                // When the RUC_API_URL environment variable is set, it overrides the default
                // service address.
                string url = Environment.GetEnvironmentVariable("RUC_API_URL") ?? "https://ruc.com.pe/api/beta/ruc";
                var client = new RestClient(url);

                var request = new RestRequest(Method.POST);
                request.AddHeader("content-type", "application/json");
                request.AddJsonBody(new { ruc = IdFiscal.Trim() });

                IRestResponse response = client.Execute(request);
                // An HTTP failure returns the empty Personas, and so does a success flag that is
                // false or missing. The caller sees these cases the same as not found.
                if (!response.IsSuccessful)
                {
                    return objPer;
                }
                JObject jres = JObject.Parse(response.Content);
                if (!Convert.ToBoolean(jres["success"]))
                {
                    return objPer;
                }

                JToken ent = jres["entity"];

                // Fields missing from the entity stay null through ?., and Id stays 0. CodigoPais
                // is fixed for every result from this source.
                objPer.IdFiscal = ent["ruc"]?.ToString();
                objPer.Nombre = ent["nombre_o_razon_social"]?.ToString();
                objPer.DireccionFiscal = ent["direccion_completa"]?.ToString();
                objPer.Ubigeo = ent["ubigeo"]?.ToString();
                objPer.Estado = ent["estado_del_contribuyente"]?.ToString();
                objPer.Condicion = ent["condicion_de_domicilio"]?.ToString();
                objPer.CodigoPais = "es-PE";
                return objPer;
            }


            using (SqlConnection con = new SqlConnection(modConexion.Conexion().ConnectionString))
            {
                // Any database error is swallowed, and whatever was read before it is returned.
                try
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = con;

                    cmd.CommandText = "select Id, IdFiscal, Nombre, CodigoPais from INTIdentidadPersonas where IdFiscal = @IdFiscal";

                    cmd.Parameters.AddWithValue("@IdFiscal", IdFiscal.Trim());

                    var result = cmd.ExecuteReader();
                    // If several rows share the IdFiscal, each row overwrites the previous one, so
                    // the last row read wins. A NULL column leaves its field unset.
                    while (result.Read())
                    {
                        if (!result.IsDBNull(0))
                        {
                            objPer.Id = result.GetInt32(0);
                        }
                        if (!result.IsDBNull(1))
                        {
                            objPer.IdFiscal = result.GetString(1);
                        }
                        if (!result.IsDBNull(2))
                        {
                            objPer.Nombre = result.GetString(2);
                        }
                        if (!result.IsDBNull(3))
                        {
                            objPer.CodigoPais = result.GetString(3);
                        }
                    }
                    result.Close();
                }
                catch (Exception)
                {
                }
                finally
                {
                    con.Close();
                }
            }
            return objPer;
        }

        /// <summary>
        /// Returns Estatus true even when the IdFiscal already exists, because the IF NOT EXISTS
        /// guard then skips the insert without raising an error. Only IdFiscal, Nombre and
        /// CodigoPais are stored.
        /// </summary>
        public Retornos InsertPersonas(Personas item)
        {
            Retornos Valores = new Retornos();

            using (SqlConnection con = new SqlConnection(modConexion.Conexion().ConnectionString))
            {
                try
                {
                    con.Open();
                    SqlCommand cmd = new SqlCommand();
                    cmd.CommandType = CommandType.Text;
                    cmd.Connection = con;

                    cmd.CommandText = @"if NOT EXISTS (select * from INTIdentidadPersonas where IdFiscal = @IdFiscal)
begin	
INSERT INTO [dbo].[INTIdentidadPersonas]
           ([IdFiscal]
           ,[Nombre]
           ,[CodigoPais])
     VALUES
           (@IdFiscal
           ,@Nombre
           ,@CodigoPais)

END";
                    cmd.Parameters.AddWithValue("@IdFiscal", item.IdFiscal);
                    // A null Nombre or CodigoPais is sent as DBNull, so the column gets NULL.
                    // IdFiscal has no such conversion, so a null id makes the command fail and its
                    // message is returned.
                    cmd.Parameters.AddWithValue("@Nombre", (object)item.Nombre ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@CodigoPais", (object)item.CodigoPais ?? DBNull.Value);

                    cmd.ExecuteNonQuery();
                    Valores.Estatus = true;
                }
                catch (Exception e)
                {
                    Valores.Estatus = false;
                    Valores.Mensaje = e.Message;
                }
                finally
                {
                    con.Close();
                }
            }

            return Valores;
        }
    }
}
