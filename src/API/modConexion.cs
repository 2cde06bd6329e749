/*
 * Builds the SQL Server connection settings from an encrypted string embedded in the class. That
 * string is decrypted into JSON, and the JSON gives four encrypted values. Each value is then
 * decrypted with its own key into the server, database, user and password. All of this runs on
 * every call, so every repository method repeats the decryption.
 */
using MineTia.CommonLibrary.Seguridad;
using Newtonsoft.Json;
using System.Data.SqlClient;

public static class modConexion
{
    /// <summary>
    /// Establece los parámetros de conexión
    /// </summary>
    /// <remarks>Toda conexión a SQL utilizará los parámetros establecidos aquí</remarks>
    public static SqlConnectionStringBuilder Conexion()
    {
        string dbEncriptado = "LEx07G-ArHKS0Km4LJ7htGSJUUDrBrPDO3Z18sLpGvHl3Ajsg7kiXKJr04sDiFZiBDMkySVaOBudEHQO4UBkwIzSF4HMdhPm4NT41Kp6t5DU-DVBDXcXJ3NMMV5dGNqNuZx-xKFwzEOwhhLuWYwPLf2Qpiq517ROsuyRCUXP7H8E0jqn0kkxa9Ugzu6kbXAMSk83TSpe6bV0Ga4mAKTlhiXDKGn67rUeTcwIBtxgBhZtw1mgfTIJKpF4WIkczNxsvQlQ2INTQ9tVlohq0hPCNUaM2O79psEq";
        Encriptacion Desencriptar = new Encriptacion();

        var AlgoritmoPrivado = dbEncriptado.Trim().Replace("-", "+");

        // The result must be JSON with the C1 to C4 properties that DatosCliente declares.
        var JsonConexion = Desencriptar.SuperDecripto(AlgoritmoPrivado, "MPV");

        DatosCliente DatosServidor = JsonConvert.DeserializeObject<DatosCliente>(JsonConexion);

        SqlConnectionStringBuilder SqlBuilder = new SqlConnectionStringBuilder();
        SqlBuilder.DataSource = Desencriptar.SuperDecripto(DatosServidor.C1, "MDP");
        SqlBuilder.InitialCatalog = Desencriptar.SuperDecripto(DatosServidor.C2, "DDM");
        SqlBuilder.UserID = Desencriptar.SuperDecripto(DatosServidor.C3, "DDB");
        SqlBuilder.Password = Desencriptar.SuperDecripto(DatosServidor.C4, "JLA");
        SqlBuilder.MultipleActiveResultSets = true;
        // A ConnectTimeout of 0 makes opening a connection wait with no time limit. The pool may
        // hold up to 1000 connections.
        SqlBuilder.ConnectTimeout = 0;
        SqlBuilder.MaxPoolSize = 1000;
        return SqlBuilder;
    }
    /// <summary>
    /// C1 to C4 map, in order, to DataSource, InitialCatalog, UserID and Password above.
    /// </summary>
    class DatosCliente
    {
        public string C1 { get; set; }
        public string C2 { get; set; }
        public string C3 { get; set; }
        public string C4 { get; set; }
    }

}
