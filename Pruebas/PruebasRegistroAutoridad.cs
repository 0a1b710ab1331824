/*
 * Integration tests for the identification, request and certificate services against the
 * registration service on localhost port 5080. The class fixture starts that service once for the
 * class if nothing is listening, and stops it only if it started it. The tests cover a login that
 * returns a JWT with a role claim, and requests filtered by email. They also cover issuing and
 * installing a certificate with its private key, and each service's error message built from the
 * server's detail.
 */
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using GeneradorCertificadoLocal.Infraestructura.Servicios;
using GeneradorCertificadoLocal.Infraestructura.Utilidades;
using GeneradorCertificadoLocal.Nucleo.Modelos;
using Xunit;

namespace GeneradorCertificadoLocal.Pruebas
{
    // Arranca el sustituto de la API (stubs/RegistroAutoridad, ya compilado por la solución) si nadie escucha en el puerto 5080.
    public sealed class ServidorRegistroAutoridad : IDisposable
    {
        /// <summary>
        /// Null when a server was already listening, so Dispose leaves that server running.
        /// </summary>
        private readonly Process? proceso;

        public ServidorRegistroAutoridad()
        {
            if (Escuchando())
                return;

            string raiz = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder until it finds the folder that holds the
            // solution file.
            while (!File.Exists(Path.Combine(raiz, "GenCertificadosLocales.slnx")))
                raiz = Path.GetDirectoryName(raiz.TrimEnd(Path.DirectorySeparatorChar))!;
            // Takes the most recently written RegistroAutoridad.dll under any configuration or
            // framework folder in bin.
            string programa = Directory.GetFiles(Path.Combine(raiz, "stubs", "RegistroAutoridad", "bin"), "RegistroAutoridad.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();

            var inicio = new ProcessStartInfo("dotnet", $"\"{programa}\"") { UseShellExecute = false };
            // Double underscores map to ':' in ASP.NET Core configuration, which lowers the
            // server's log output to warnings.
            inicio.EnvironmentVariables["Logging__LogLevel__Default"] = "Warning";
            proceso = Process.Start(inicio);
            // Polls up to 300 times at 200 ms, about a minute. If the port never opens, the
            // constructor returns anyway and the tests fail on their first call.
            for (int intento = 0; intento < 300 && !Escuchando(); intento++)
                Thread.Sleep(200);
        }

        private static bool Escuchando()
        {
            try
            {
                // Any listener on the port counts, not only this service.
                using var cliente = new TcpClient("localhost", 5080);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (proceso is { HasExited: false })
                proceso.Kill();
        }
    }

    public class PruebasRegistroAutoridad : IClassFixture<ServidorRegistroAutoridad>
    {
        /// <summary>
        /// The default key is the one the server accepts. Tests pass another key to provoke the
        /// failure.
        /// </summary>
        private static Task<string?> IniciarSesion(string clave = "Clave-RA-2026") =>
            new Identificacion().ObtenerTokenAsync(new Credencial { Usuario = "operador.ra", Clave = clave });

        [Fact]
        public async Task ObtenerToken_DevuelveJwtConRolOFallaConElDetalleDelServidor()
        {
            var jwt = new JwtSecurityTokenHandler().ReadJwtToken(await IniciarSesion());
            Assert.Contains(jwt.Claims, i => i.Type.Contains("role"));

            var ex = await Assert.ThrowsAsync<Exception>(() => IniciarSesion("clave-errada"));
            // The service prefixes its own text to the detail returned by the server.
            Assert.Equal("Falla en obtención de Token: Usuario o clave incorrectos", ex.Message);
        }

        [Fact]
        public async Task ObtenerSolicitudes_DevuelveLasDelCorreoOFallaSinNinguna()
        {
            string token = (await IniciarSesion())!;
            var servicio = new ServicioSolicitudCreacionCertificado();

            var solicitudes = (await servicio.ObtenerSolicitudes("ana.perez@ejemplo.co", token))!.ToList();
            // Each Selector joins code, type and date with hyphens. Both requests for this email
            // must appear, in this order.
            Assert.Equal(new[] { "PED-1001-Persona Natural-20/11/2026", "PED-1002-Representante Legal-1/12/2026" }, solicitudes.Select(i => i!.Selector));
            Assert.All(solicitudes, i => Assert.Equal("ana.perez@ejemplo.co", i!.Solicitud.Correo));

            var ex = await Assert.ThrowsAsync<Exception>(() => servicio.ObtenerSolicitudes("nadie@ejemplo.co", token));
            // An email with no requests becomes an exception carrying the server's detail.
            Assert.Equal("Falla al obtener SOLICITUDES: No hay solicitudes de certificado para nadie@ejemplo.co", ex.Message);
        }

        [Fact]
        public async Task CrearCertificado_InstalaElEmitidoConSuClavePrivadaOFallaConCsrInvalido()
        {
            string token = (await IniciarSesion())!;
            var generador = new GeneradorCertificado();
            // Minimal data: only CN, street, locality and email.
            var datos = new CertificadoBase { NombreComun = "Carlos Gómez", Calle = "Carrera 5 # 1-10", Localidad = "Cali", Correo = "carlos.gomez@ejemplo.co" };

            datos.Csr = generador.GenerarCSR(datos);
            await generador.CrearCertificado(datos, token);

            byte[] modulo = GestorAlmacenDeClaves.GetKeyFromContainer("MiContenedor").Modulus;
            // The installed certificate is found by its key, the "MiContenedor" key used for the
            // CSR. Exactly one installed certificate must carry it.
            X509Certificate2 instalado = Assert.Single(new RecuperadorCertificados().Obtener()!.Cast<X509Certificate2>(),
                i => Enumerable.SequenceEqual(i.GetRSAPublicKey().ExportParameters(false).Modulus, modulo));
            // HasPrivateKey shows the issued certificate was joined with the container key before
            // installation.
            Assert.True(instalado.HasPrivateKey);
            Assert.Equal("CN=PKI Services Sub CA Class I", instalado.Issuer);
            Assert.Contains("CN=Carlos Gómez", instalado.Subject);
            // Locality arrives uppercased, as GenerarCSR writes it.
            Assert.Contains("L=CALI", instalado.Subject);

            // This is valid base64 but not a DER request, so the server rejects it and the service
            // reports its reason.
            datos.Csr = Convert.ToBase64String(Encoding.UTF8.GetBytes("no es una solicitud"));
            var ex = await Assert.ThrowsAsync<Exception>(() => generador.CrearCertificado(datos, token));
            Assert.StartsWith("Error al generar el certificado: CSR no válido", ex.Message);
        }
    }
}
