/*
 * Starts the app on an STA thread and gives the window one instance of each concrete
 * Infraestructura service for the whole session.
 */
using GeneradorCertificadoLocal.Infraestructura.Servicios;

namespace GeneradorCertifidadoLocal.Fachada
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmGeneradorCertificado(new Identificacion(), new ServicioSolicitudCreacionCertificado(),
                new GeneradorCertificado(), new RecuperadorCertificados()));
        }
    }
}
