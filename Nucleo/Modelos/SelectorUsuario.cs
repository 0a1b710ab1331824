/*
 * Pairs a Selector string with one SolicitudCreacionCertificado; ObtenerSolicitudes returns a
 * sequence of these.
 */
namespace GeneradorCertificadoLocal.Nucleo.Modelos;

public class SelectorUsuario
{
    public string Selector { get; set; }
    public SolicitudCreacionCertificado Solicitud { get; set; }
}
