/*
 * Lists the current user's personal certificates that have a private key and whose issuer common
 * name matches one fixed CA name, compared after upper-casing. The store is opened read-only, and
 * each kind of store failure is rethrown as an Exception with its own Spanish message.
 */
using GeneradorCertificadoLocal.Nucleo.Interfaces;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using GeneradorCertificadoLocal.Nucleo.Modelos;
using System.Security.Cryptography;
using System.Security;

namespace GeneradorCertificadoLocal.Infraestructura.Servicios
{
    public class RecuperadorCertificados : IRecuperadorCertificados
    {
        public X509Certificate2Collection? Obtener()
        {
            try
            {
                X509Certificate2Collection? certificadoCollection = new X509Certificate2Collection();

                using (X509Store x509StoreLocal = new(StoreName.My, StoreLocation.CurrentUser))
                {
                    x509StoreLocal.Open(OpenFlags.ReadOnly);
                    X509Certificate2Collection? certCollection = x509StoreLocal.Certificates;

                    // An empty store yields an empty collection, not null.
                    if (certCollection == null)
                        return certificadoCollection;

                    if (certCollection.Count == 0)
                        return certificadoCollection;

                    foreach (var cert in certCollection)
                    {
                        // For an issuer like CN=Name, O=Org, the parts are trimmed and the first
                        // one starting with CN= yields Name. A certificate whose issuer has no CN
                        // part gives null and is skipped.
                        string? caPropietario = cert.Issuer.Split(",", StringSplitOptions.None).Select(i => i.Trim())
                            .FirstOrDefault(i => i.StartsWith("CN="))?.Substring(3);

                        if(caPropietario is not null && caPropietario.ToUpper() == "PKI SERVICES SUB CA CLASS I" && cert.HasPrivateKey)
                            certificadoCollection.Add(cert);
                    }

                        return certificadoCollection;
                }                
            }
            catch (CryptographicException ex)
            {
                // The specific catches come before the general one so each failure kind keeps its
                // own message; only the inner message text is carried over.
                throw new Exception($"Error al recuperar certificados, el depósito no pudo ser abierto: {ex.Message}");
            }
            catch (SecurityException ex)
            {
                throw new Exception($"Error al recuperar certificados, no dispone de permisos: {ex.Message}");
            }
            catch (ArgumentException ex)
            {
                throw new Exception($"Error al recuperar certificados, el depósito contiene valores no válidos: {ex.Message}");
            }
            catch (Exception ex)
            {
                throw new Exception($"Error al recuperar certificados: {ex.Message}");
            }
        }
    }
}
