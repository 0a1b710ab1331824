/*
 * Generic wrapper that exposes a single value of type T through Dato.
 */
namespace GeneradorCertificadoLocal.Nucleo.Modelos;

public class Respuesta<T>
{
    public T Dato { get; set; }
}
