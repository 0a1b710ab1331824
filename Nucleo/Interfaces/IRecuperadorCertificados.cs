/*
 * Declares a source that returns a collection of X.509 certificates.
 */
using System.Security.Cryptography.X509Certificates;

namespace GeneradorCertificadoLocal.Nucleo.Interfaces;

public interface IRecuperadorCertificados
{
    X509Certificate2Collection Obtener();
}
