/*
 * Declares an asynchronous lookup returning SelectorUsuario pairs for a correo value and token.
 */
using GeneradorCertificadoLocal.Nucleo.Modelos;
namespace GeneradorCertificadoLocal.Nucleo.Interfaces;

public interface IServicioSolicitudCreacionCertificado
{
    Task<IEnumerable<SelectorUsuario>> ObtenerSolicitudes(string correo, string token);
}
