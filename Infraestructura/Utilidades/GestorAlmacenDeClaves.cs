/*
 * Static helpers over a named RSA key container that create a 2048-bit pair, export it with its
 * private values, or delete it. They repeat the key handling in GeneradorCertificado but take the
 * container name as a parameter.
 */
using System.Security.Cryptography;

namespace GeneradorCertificadoLocal.Infraestructura.Utilidades
{
    public class GestorAlmacenDeClaves
    {
        public static async Task GenKey_SaveInContainerAsync(string containerName)
        {
            var cp = new CspParameters
            {
                KeyContainerName = containerName,
                Flags = CspProviderFlags.UseArchivableKey
            };

            // If the container already holds a key, that key is opened and the size argument has
            // no effect; otherwise a new pair is generated and persisted there.
            using (var rsa = new RSACryptoServiceProvider(2048, cp))
            {
                RSAParameters key = rsa.ExportParameters(true);
            }
        }
        public static RSAParameters GetKeyFromContainer(string containerName)
        {
            CspParameters cp = new();
            cp.KeyContainerName = containerName;

            using (RSACryptoServiceProvider rsa = new(cp))
            {
                //rsa access the container and export the key.
                RSAParameters key = rsa.ExportParameters(true);

                Console.WriteLine("Key retrieved from container : \n " + rsa.ToXmlString(false));

                return key;

            }
        }
        public static void DeleteKeyFromContainer(string containerName)
        {
            var cp = new CspParameters
            {
                KeyContainerName = containerName
            };

            // Setting PersistKeyInCsp to false and then calling Clear removes the key from the
            // container rather than only releasing the handle.
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cp)
            {
                PersistKeyInCsp = false
            };

            using (rsa)
            {
                rsa.Clear();
                Console.WriteLine("Key deleted.");
            }
        }
    }
}
