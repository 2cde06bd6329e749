// Stand-in for MineTia.CommonLibrary.Seguridad (the maker's own library, not served): only SuperDecripto,
// which modConexion calls. Base64, TripleDES in ECB mode with PKCS7 padding, key = MD5 of the key string.
using System;
using System.Security.Cryptography;
using System.Text;

namespace MineTia.CommonLibrary.Seguridad
{
    public class Encriptacion
    {
        public string SuperDecripto(string texto, string clave)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDES tripleDes = TripleDES.Create())
            {
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(clave));
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = PaddingMode.PKCS7;
                byte[] datos = Convert.FromBase64String(texto);
                return Encoding.UTF8.GetString(tripleDes.CreateDecryptor().TransformFinalBlock(datos, 0, datos.Length));
            }
        }
    }
}
