/*
 * Wraps an array of Error entries; Errors is null until assigned.
 */
namespace GeneradorCertificadoLocal.Nucleo.Modelos;

public class ErrorBack
{
    public Error[] Errors { get; set; }
}
