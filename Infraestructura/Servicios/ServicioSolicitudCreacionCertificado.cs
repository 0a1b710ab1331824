/*
 * Fetches the certificate creation requests tied to an e-mail from the API and turns each into a
 * SelectorUsuario whose label joins order, certificate and creation date. The token is sent as a
 * bearer header and is also parsed as a JWT. A token that is not a well-formed JWT therefore fails
 * before any request is made, and its error is wrapped like the others.
 */
using GeneradorCertificadoLocal.Nucleo.Interfaces;
using GeneradorCertificadoLocal.Nucleo.Modelos;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http.Json;
using System.Net.Http;
using System.Threading.Tasks;
using System.Text.Json;
using System.Configuration;
using System.Net;
using System.Globalization;

namespace GeneradorCertificadoLocal.Infraestructura.Servicios
{
    public class ServicioSolicitudCreacionCertificado :IServicioSolicitudCreacionCertificado
    {
        public async Task<IEnumerable<SelectorUsuario?>?> ObtenerSolicitudes(string correo,string token)
        {
            try
            {
                // The e-mail goes into the path as given, and the query always asks for
                // factura=FACTURA.
                var url = $"{ConfigurationManager.AppSettings["UrlApi"]}/SolicitudCreacionCertificado/correo/{correo}?factura=FACTURA";

                var tokenJWT = new JwtSecurityTokenHandler().ReadJwtToken(token);

                string? claim = tokenJWT.Claims.FirstOrDefault(i => i.Type.Contains("role"))?.Value;

                using HttpClient cliente = new();
                cliente.DefaultRequestHeaders.Add("Authorization", $"Bearer {token}");
                HttpResponseMessage respuesta = await cliente.GetAsync(url);

                if (respuesta.StatusCode == HttpStatusCode.BadRequest)
                {
                    string contenido = await respuesta.Content.ReadAsStringAsync();

                    var jsonOptions = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                    };
                    
                    throw new Exception(JsonSerializer.Deserialize<ErrorBack>(contenido, jsonOptions)?.Errors?[0].Detail);
                }

                Respuesta<IEnumerable<SolicitudCreacionCertificado>?>? solicitudes = await respuesta.Content.ReadFromJsonAsync<Respuesta<IEnumerable<SolicitudCreacionCertificado>?>?>();

                // Select is deferred, so labels are built and each Correo is cut only when the
                // caller enumerates, and errors at that point escape this method's catch. With
                // Pedido 12, Certificado ABC and no creation date, the label is "12-ABC-". A
                // Correo of "first;second" becomes "first".
                return solicitudes?.Dato?.ToList().Select(i =>
                {
                    DateTimeFormatInfo dtfi = CultureInfo.CreateSpecificCulture("es-CO").DateTimeFormat;
                     // The date uses the es-CO short date pattern, and a missing date leaves the
                     // last segment of the label empty.
                     var fechaCreacion = i.FechaCreacion.HasValue ? i.FechaCreacion.GetValueOrDefault().ToString("d", dtfi) : null;
                    var selector = $"{i.Pedido}-{i.Certificado}-{fechaCreacion}";
                    i.Correo = i.Correo?.Split(";")[0];

                    return new SelectorUsuario { Selector = selector, Solicitud = i };
                });

            }
            catch (Exception ex)
            {
                throw new Exception($"Falla al obtener SOLICITUDES: {ex.Message}");
            }
        }
    }
}
