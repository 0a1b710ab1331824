/*
 * Declares an asynchronous exchange of a user-and-key credential for a token string.
 */
using GeneradorCertificadoLocal.Nucleo.Modelos;
namespace GeneradorCertificadoLocal.Nucleo.Interfaces;

public interface IServicioIdentificacion
{
    Task<string> ObtenerTokenAsync(Credencial credencial);
}
