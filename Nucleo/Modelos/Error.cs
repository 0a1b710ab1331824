/*
 * Describes one error with a numeric status, a title and a detail text.
 */
namespace GeneradorCertificadoLocal.Nucleo.Modelos
{
    public class Error
    {
        public int Status { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
    }
}
