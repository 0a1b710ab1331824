/*
 * Holds the data for one certificate as plain settable text properties, which is what
 * IGeneradorCertificado takes to build a CSR or create a certificate. Every property is a string
 * and stays null until assigned.
 */
namespace GeneradorCertificadoLocal.Nucleo.Modelos;

public class CertificadoBase
{
    public string Csr { get; set; }
    public string UsuarioFinal { get; set; }
    public string Clave { get; set; }
    public string NombreComun { get; set; }
    public string Organizacion { get; set; }
    public string Calle { get; set; }
    public string Titulo { get; set; }
    public string Localidad { get; set; }
    public string Estado { get; set; }
    public string Nombre { get; set; }
    public string Apellido { get; set; }
    public string OrganizacionId { get; set; }
    public string Correo { get; set; }
    public string Pais { get; set; }
    public string TipoCertificado { get; set; }
    /// <summary>
    /// Duration and key length are kept as text, so any numeric use means the caller must parse
    /// them first.
    /// </summary>
    public string DuracionCertificado { get; set; }
    public string LongitudRsaKey { get; set; }
    public string SerialNumber { get; set; }
    public string Cargo { get; set; }
    public string Area { get; set; }
    public string Descripcion { get; set; }
}
