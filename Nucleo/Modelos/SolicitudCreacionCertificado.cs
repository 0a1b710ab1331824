/*
 * Holds one certificate creation request record: the requester's identity and contact data,
 * evidence and approval or denial data, and subject fields that share names with CertificadoBase.
 * Id defaults to zero and every string to null until assigned.
 */
namespace GeneradorCertificadoLocal.Nucleo.Modelos;

public class SolicitudCreacionCertificado
{
    public int Id { get; set; }
    public string Documento { get; set; }
    public string Nombre { get; set; }
    public string Apellido { get; set; }
    public string Correo { get; set; }
    public string Pedido { get; set; }
    public string Certificado { get; set; }
    public string Evidencias01 { get; set; }
    public string Evidencias02 { get; set; }
    public string Evidencias03 { get; set; }
    public string EnlaceAprobacion { get; set; }
    public string DocumentoAprobacion { get; set; }
    public string MotivoNegacion { get; set; }
    public string Direccion { get; set; }
    public string UsuarioFinal { get; set; }
    public string Estado { get; set; }
    /// <summary>
    /// The three dates are nullable DateTime values, so each one can be null when unset instead of
    /// defaulting to DateTime.MinValue as a plain DateTime would.
    /// </summary>
    public DateTime? FechaCreacion { get; set; }
    public DateTime? FechaAprobacion { get; set; }
    public DateTime? FechaNegacion { get; set; }
    public string ObservacionRa { get; set; }
    public string UsoCertificado { get; set; }
    public string ProveedorTecnologico { get; set; }
    /// <summary>
    /// No conversion to CertificadoBase is declared, and some names differ (EstadoDireccion here
    /// versus CertificadoBase.Estado), so any copying between the two types must match each field
    /// explicitly.
    /// </summary>
    public string EstadoDireccion { get; set; }
    public string Calle { get; set; }
    public string Pais { get; set; }
    public string SerialNumber { get; set; }
    public string NombreComun { get; set; }
    public string Localidad { get; set; }
    public string Organizacion { get; set; }
    public string OrganizacionId { get; set; }
    public string DuracionCertificado { get; set; }
    public string Cargo { get; set; }
    public string Area { get; set; }
    public string Descripcion { get; set; }
}
