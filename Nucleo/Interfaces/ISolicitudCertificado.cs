/*
 * Declares a synchronous lookup returning a request string for a user and token.
 */
namespace GeneradorCertificadoLocal.Nucleo.Interfaces;

public interface ISolicitudCertificado
{
    string ObtenerSolicitud(string usuario, string token);
}
