/*
 * Builds a 2048-bit RSA signing request and keeps its key pair in the named CSP container
 * "MiContenedor". The request's subject comes from the request data, and its alternative name
 * holds the e-mail. Later, the certificate the API issues becomes a store entry bound to that same
 * key. GenerarCSR first wipes the container through BorrarClaves, so each call produces a fresh
 * key. CrearCertificado reads the private key back from the container by name, so it must follow
 * GenerarCSR for the same user and come before any later wipe.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Configuration;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Xml.Serialization;
using GeneradorCertificadoLocal.Nucleo.Interfaces;
using GeneradorCertificadoLocal.Nucleo.Modelos;
using System;
using System.Data.Common;

namespace GeneradorCertificadoLocal.Infraestructura.Servicios
{
    public class GeneradorCertificado : IGeneradorCertificado
    {
        /// <summary>
        /// Returns the DER-encoded request as one base64 string. The signing key stays persisted in
        /// the container after return, because the provider is built with a container name and
        /// PersistKeyInCsp keeps its default.
        /// </summary>
        public string GenerarCSR(CertificadoBase datos)
        {
            // Wiping the container first makes the constructor below generate a new key instead of
            // loading whatever pair an earlier call left there.
            BorrarClaves();
           
            SubjectAlternativeNameBuilder constructorSAN = new SubjectAlternativeNameBuilder();
            // Correo goes into the subject alternative name extension, and the true passed to
            // Build marks that extension critical.
            constructorSAN.AddEmailAddress(datos.Correo);
            X509Extension SAN = constructorSAN.Build(true);

            // GetSubjectName throws when the common name is blank, so a request without CN stops
            // here before a new key is generated.
            X500DistinguishedName distinguishedName = new X500DistinguishedName(GetSubjectName(datos));

            // BorrarClaves and GetKeyFromContainer use this same container name, so renaming it in
            // one place alone would separate the request key from the issued certificate.
            var cspParams = new CspParameters
            {
                KeyContainerName = "MiContenedor",
                Flags = CspProviderFlags.UseArchivableKey
            };

            // Passing a container name with the size creates a new 2048-bit pair there when the
            // container holds none, which the earlier wipe ensures.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048, cspParams))
            {
                var signaturePadding = RSASignaturePadding.Pkcs1;

                // The request is signed with SHA-256 and PKCS#1 v1.5 padding, and
                // CreateSigningRequest returns its DER bytes.
                byte[] csrBytes = new CertificateRequest(distinguishedName, rsa, HashAlgorithmName.SHA256, signaturePadding)
                {
                    CertificateExtensions = { SAN }
                }.CreateSigningRequest();

                string textoEnBase64 = Convert.ToBase64String(csrBytes);

                StringBuilder csrCadena = new StringBuilder();
                csrCadena.Append("-----BEGIN CERTIFICATE REQUEST-----\n");

                int columna = 0;
                string buffer = string.Empty;

                foreach (char caracter in textoEnBase64)
                {
                    if (columna < 64)
                    {
                        buffer += caracter;
                        columna++;
                    }

                    if (columna == 64)
                    {
                        csrCadena.Append(buffer);
                        csrCadena.Append('\n');
                        columna = 0;
                        buffer = string.Empty;
                    }
                }

                textoEnBase64 = Convert.ToBase64String(csrBytes);

                return textoEnBase64;
            }
        }
        /// <summary>
        /// Builds the subject as comma-separated attributes in a fixed order, trimming each value
        /// and skipping blank ones. Only the common name is required. For NombreComun " Ana " and
        /// Organizacion "acme" with all else empty, the result is CN="Ana",O="ACME".
        /// </summary>
        static string GetSubjectName(CertificadoBase datos)
        {
            if (datos == null)
                return string.Empty;

            string nombreSujeto = string.Empty;

            if (string.IsNullOrEmpty(datos?.NombreComun?.Trim()))
                throw new Exception("El (CN=) es imprescindible!");
            else
                nombreSujeto += "CN=" + Entrecomillar(datos.NombreComun.Trim());

            if (!string.IsNullOrEmpty(datos?.Organizacion?.Trim()))
                nombreSujeto += ",O=" + Entrecomillar(datos.Organizacion.Trim().ToUpper());

            if (!string.IsNullOrEmpty(datos?.Calle?.Trim()))
                nombreSujeto += ",STREET=" + Entrecomillar(datos.Calle.Trim().ToUpper());

            if (!string.IsNullOrEmpty(datos?.Titulo?.Trim()))
                nombreSujeto += ",T=" + Entrecomillar(datos.Titulo.Trim().ToUpper());

            if (!string.IsNullOrEmpty(datos?.Localidad?.Trim()))
                nombreSujeto += ",L=" + Entrecomillar(datos.Localidad.Trim().ToUpper());

            if (!string.IsNullOrEmpty(datos?.Estado?.Trim()))
                nombreSujeto += ",ST=" + Entrecomillar(datos.Estado.Trim().ToUpper());

            if (!string.IsNullOrEmpty(datos?.Nombre?.Trim()))
                nombreSujeto += ",2.5.4.42=" + Entrecomillar(datos.Nombre.Trim().ToUpper());

            if (!string.IsNullOrEmpty(datos?.Apellido?.Trim()))
                nombreSujeto += ",2.5.4.4=" + Entrecomillar(datos.Apellido.Trim().ToUpper());

            if (!string.IsNullOrEmpty(datos?.SerialNumber?.Trim()))
                nombreSujeto += ",2.5.4.5=" + Entrecomillar(datos.SerialNumber.Trim());

            if (!string.IsNullOrEmpty(datos?.Pais?.Trim()))
                nombreSujeto += ",2.5.4.6=" + Entrecomillar(datos.Pais.Trim());

            // Area and Cargo each add a separate OU attribute, Area first, so both can appear in
            // one subject.
            if (!string.IsNullOrEmpty(datos?.Area?.Trim()))
                nombreSujeto += ",OU=" + Entrecomillar(datos.Area.Trim());

            if (!string.IsNullOrEmpty(datos?.Cargo?.Trim()))
                nombreSujeto += ",OU=" + Entrecomillar(datos.Cargo.Trim());

            if (!string.IsNullOrEmpty(datos?.OrganizacionId?.Trim()))
                nombreSujeto += ",2.5.4.45=" + Entrecomillar(datos.OrganizacionId.Trim().ToUpper());

            return nombreSujeto;
        }

        // Cada valor va entre comillas, con las comillas de dentro dobladas, para que una coma, un '+' o un ';' no parta el nombre.
        static string Entrecomillar(string valor) => "\"" + valor.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Posts the request data with the bearer token to the API's certificate endpoint and
        /// expects a Respuesta whose Dato is the issued certificate in base64. It attaches the
        /// container's private key and adds the result to the current user's personal store. Any
        /// failure is rethrown as a new Exception carrying only a Spanish prefix and the inner
        /// message.
        /// </summary>
        public async Task CrearCertificado(CertificadoBase datos,string token)
        {
           
            try
            {
                using (HttpClient cliente = new())
                {
                    cliente.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                    HttpResponseMessage respuesta = await cliente.PostAsJsonAsync(
                    $"{ConfigurationManager.AppSettings["UrlApi"]}/Certificado/factura", datos);

                    // Only 400 is treated as an error here, with the raw body as the message;
                    // other statuses fall through to reading the body as a Respuesta.
                    if (respuesta.StatusCode == HttpStatusCode.BadRequest)
                    {
                        string contenidoError = await respuesta.Content.ReadAsStringAsync();

                        throw new Exception(contenidoError);
                    }

                    Respuesta<string>? respuestaCorrecta = await respuesta.Content.ReadFromJsonAsync<Respuesta<string>?>();
                    string? certificadoPublico = respuestaCorrecta?.Dato;

                    byte[] certBytes = Convert.FromBase64String(certificadoPublico);
                    X509Certificate2 certificado = new X509Certificate2(certBytes);

                    // Loads the key GenerarCSR left in the container. The certificate's public key
                    // must match it, or CopyWithPrivateKey throws.
                    var key = GetKeyFromContainer("MiContenedor");
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                    {
                        rsa.ImportParameters(key);

                        X509Certificate2 certificadoConLlavePrivada = certificado.CopyWithPrivateKey(rsa);

                        using (X509Store almacenDeCertificados = new(StoreName.My, StoreLocation.CurrentUser))
                        {
                            X509KeyStorageFlags flags = X509KeyStorageFlags.Exportable | X509KeyStorageFlags.PersistKeySet;
                            // Round-tripping through a PFX with PersistKeySet gives the stored
                            // certificate a persisted copy of its private key that outlives the
                            // disposed rsa. Exportable lets that key be exported from the store
                            // later.
                            X509Certificate2 certificadoAlmacenable = new X509Certificate2(certificadoConLlavePrivada.Export(X509ContentType.Pfx, ""), "", flags);

                            almacenDeCertificados.Open(OpenFlags.ReadWrite);
                            almacenDeCertificados.Add(certificadoAlmacenable);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Error al generar el certificado: {ex.Message}");
            }
        }
        /// <summary>
        /// Deletes the key pair in "MiContenedor": setting PersistKeyInCsp to false and then
        /// calling Clear removes the key from the container rather than only releasing the handle.
        /// </summary>
        public void BorrarClaves()
        {
            var cp = new CspParameters
            {
                KeyContainerName = "MiContenedor"
            };

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(cp)
            {
                PersistKeyInCsp = false
            };

            using (rsa)
            {
                rsa.Clear();
                Console.WriteLine("Clave borrada.");
            }
        }
        /// <summary>
        /// Opens the named container and exports its full parameters, private values included, so
        /// CrearCertificado can import them into an in-memory provider. Only the public part is
        /// written to the console.
        /// </summary>
        RSAParameters GetKeyFromContainer(string containerName)
        {
            CspParameters cp = new();
            cp.KeyContainerName = containerName;

            using RSACryptoServiceProvider rsa = new(cp);

            //rsa access the container and export the key.
            RSAParameters key = rsa.ExportParameters(true);

            Console.WriteLine("Key retrieved from container : \n " + rsa.ToXmlString(false));

            return key;

        }
    }
}
