/*
 * Holds a user name and key, passed to IServicioIdentificacion to get a token.
 */
namespace GeneradorCertificadoLocal.Nucleo.Modelos;

public class Credencial
{
    public string Usuario { get; set; }
    public string Clave { get; set; }
}
