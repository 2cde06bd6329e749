// Stand-in for SQL Server (not to be had here), run with `dotnet run stubs/SqlServer.cs`: enough TDS 7.4 on 127.0.0.1:1433
// for SqlClient, with table INTIdentidadPersonas in memory. It runs PersonasRepositorio's two statement shapes:
// select ... where columna = @p, and if not exists (select ... where columna = @p) begin insert ... values (...) end.
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

var filas = new List<Dictionary<string, object?>>();
byte[] intercalacion = [9, 4, 0xD0, 0, 0x34];
var servidor = new TcpListener(IPAddress.Loopback, 1433);
servidor.Start();
while (true)
{
    var red = servidor.AcceptTcpClient().GetStream();
    new Thread(() => Atender(red)).Start();
}

void Atender(NetworkStream red)
{
    try
    {
        while (true)
        {
            var cabecera = new byte[8];
            var mensaje = new MemoryStream();
            do
            {
                red.ReadExactly(cabecera);
                var cuerpo = new byte[(cabecera[2] << 8 | cabecera[3]) - 8];
                red.ReadExactly(cuerpo);
                mensaje.Write(cuerpo);
            } while ((cabecera[1] & 1) == 0);
            var escritor = new BinaryWriter(new MemoryStream(), Encoding.Unicode);
            if (cabecera[0] == 0x12)
            {
                // PRELOGIN: VERSION, ENCRYPTION NOT_SUP, MARS apagado
                escritor.Write((byte[])[0, 0, 16, 0, 6, 1, 0, 22, 0, 1, 4, 0, 23, 0, 1, 0xFF, 16, 0, 0, 0, 0, 0, 2, 0]);
            }
            else if (cabecera[0] == 0x10)
            {
                // LOGIN7: ENVCHANGE de la intercalación, LOGINACK con TDS 7.4 y DONE
                escritor.Write((byte[])[0xE3, 8, 0, 7, 5, .. intercalacion, 0, 0xAD, 10, 0, 1, 0x74, 0, 0, 4, 0, 16, 0, 0, 0]);
                // Any LOGIN7 gets this acknowledgement, because the user name and password in it
                // are never read or checked, unlike SQL Server, which refuses a failed login.
                Terminar(escritor, 0xFD, 0, 0);
            }
            else
            {
                Ejecutar(new BinaryReader(new MemoryStream(mensaje.ToArray()), Encoding.Unicode), escritor);
            }
            var datos = ((MemoryStream)escritor.BaseStream).ToArray();
            for (int inicio = 0; inicio < datos.Length; inicio += 4088)
            {
                int largo = Math.Min(4088, datos.Length - inicio);
                red.Write([4, (byte)(inicio + largo < datos.Length ? 0 : 1), (byte)((largo + 8) >> 8), (byte)(largo + 8), 0, 0, 1, 0]);
                red.Write(datos, inicio, largo);
            }
        }
    }
    catch (IOException)
    {
    }
}

void Ejecutar(BinaryReader lector, BinaryWriter escritor)
{
    // RPC sp_executesql: ALL_HEADERS, id del procedimiento y opciones, luego @stmt, @params y los del usuario
    lector.ReadBytes(lector.ReadInt32() + 2);
    var valores = new List<string?>();
    var parametros = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
    string? faltante = null;
    while (lector.BaseStream.Position < lector.BaseStream.Length)
    {
        string nombre = new string(lector.ReadChars(lector.ReadByte()));
        faltante ??= (lector.ReadByte() & 2) != 0 ? nombre : null;
        lector.ReadBytes(8);
        int largo = lector.ReadUInt16();
        valores.Add(parametros[nombre] = largo == 0xFFFF ? null : new string(lector.ReadChars(largo / 2)));
    }
    if (faltante != null)
    {
        var texto = $"The parameterized query '({valores[1]})' expects the parameter '{faltante}', which was not supplied.";
        escritor.Write((byte)0xAA);
        escritor.Write((short)(14 + 2 * texto.Length));
        escritor.Write(8178);
        escritor.Write((byte[])[1, 16, (byte)texto.Length, (byte)(texto.Length >> 8)]);
        escritor.Write(texto.ToCharArray());
        escritor.Write((byte[])[0, 0, 1, 0, 0, 0]);
        Terminar(escritor, 0xFE, 2, 0);
        return;
    }
    var opciones = RegexOptions.IgnoreCase | RegexOptions.Singleline;
    var condicion = @"where\s+(?<columna>\S+)\s*=\s*(?<parametro>@\w+)";
    var insercion = Regex.Match(valores[0]!, @"^\s*if\s+not\s+exists\s*\(.*?" + condicion + @"\s*\)\s*begin\s+insert\s+into\s+\S+\s*\(([^)]*)\)\s*values\s*\(([^)]*)\)\s*end\s*$", opciones);
    var seleccion = insercion.Success ? insercion : Regex.Match(valores[0]!, @"^\s*select\s+(.+?)\s+from\s+\S+\s+" + condicion + @"\s*$", opciones);
    var columna = Columna(seleccion.Groups["columna"].Value);
    var buscado = parametros[seleccion.Groups["parametro"].Value];
    lock (filas)
    {
        // como la intercalación por defecto: sin distinguir mayúsculas ni espacios finales
        var hallados = filas.Where(fila => fila.GetValueOrDefault(columna) is string valor && buscado != null
            && string.Equals(valor.TrimEnd(), buscado.TrimEnd(), StringComparison.OrdinalIgnoreCase)).ToList();
        if (insercion.Success)
        {
            if (hallados.Count == 0)
            {
                var fila = Columnas(insercion.Groups[1].Value).Zip(Columnas(insercion.Groups[2].Value))
                    .ToDictionary(par => par.First, par => (object?)parametros[par.Second], StringComparer.OrdinalIgnoreCase);
                fila["Id"] = filas.Count + 1;
                filas.Add(fila);
            }
            Terminar(escritor, 0xFE, 0x10, hallados.Count == 0 ? 1 : 0);
            return;
        }
        var seleccionadas = Columnas(seleccion.Groups[1].Value);
        escritor.Write((byte)0x81);
        escritor.Write((short)seleccionadas.Length);
        foreach (var nombre in seleccionadas)
        {
            // UserType, Flags (admite NULL), tipo: INTN(4) para la identidad, NVARCHAR(4000) para las demás
            escritor.Write(nombre == "Id" ? (byte[])[0, 0, 0, 0, 1, 0, 0x26, 4] : [0, 0, 0, 0, 1, 0, 0xE7, 0x40, 0x1F, .. intercalacion]);
            escritor.Write((byte)nombre.Length);
            escritor.Write(nombre.ToCharArray());
        }
        foreach (var fila in hallados)
        {
            escritor.Write((byte)0xD1);
            foreach (var nombre in seleccionadas)
            {
                var valor = fila.GetValueOrDefault(nombre);
                if (valor is int numero)
                {
                    escritor.Write((byte)4);
                    escritor.Write(numero);
                }
                else if (valor is string texto)
                {
                    escritor.Write((short)(2 * texto.Length));
                    escritor.Write(texto.ToCharArray());
                }
                else
                {
                    escritor.Write((ushort)0xFFFF);
                }
            }
        }
        Terminar(escritor, 0xFE, 0x10, hallados.Count);
    }
}

string Columna(string nombre) => nombre.Trim().Trim('[', ']');

string[] Columnas(string lista) => lista.Split(',').Select(Columna).ToArray();

void Terminar(BinaryWriter escritor, byte token, short estado, long cuenta)
{
    escritor.Write(token);
    escritor.Write(estado);
    escritor.Write((short)0);
    escritor.Write(cuenta);
}
