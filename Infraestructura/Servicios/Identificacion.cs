/*
 * Exchanges a credential for an access token by posting it as JSON to the API's Token endpoint. It
 * returns the Dato field of the Respuesta reply, or null when the reply or its Dato is missing.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http.Json;
using GeneradorCertificadoLocal.Nucleo.Interfaces;
using GeneradorCertificadoLocal.Nucleo.Modelos;
using System.Configuration;
using System.Net;
using System.Text.Json;

namespace GeneradorCertificadoLocal.Infraestructura.Servicios
{
    public class Identificacion : IServicioIdentificacion
    {
        public async Task<string?> ObtenerTokenAsync(Credencial credencial)
        {
            try
            {
                using (HttpClient cliente = new())
                {
                    HttpResponseMessage respuesta = await cliente.PostAsJsonAsync(
                    $"{ConfigurationManager.AppSettings["UrlApi"]}/Token", credencial);

                    // On 400 the body is read as ErrorBack with case-insensitive property names,
                    // and the first error's Detail becomes the message. The outer catch then adds
                    // its prefix, so callers see one combined text.
                    if (respuesta.StatusCode == HttpStatusCode.BadRequest)
                    {
                        string contenido = await respuesta.Content.ReadAsStringAsync();

                        var jsonOptions = new JsonSerializerOptions
                        {
                            PropertyNameCaseInsensitive = true,
                        };
                        throw new Exception(JsonSerializer.Deserialize<ErrorBack>(contenido, jsonOptions)?.Errors?[0].Detail);
                    }

                    Respuesta<string>? respuestaExitosa = await respuesta.Content.ReadFromJsonAsync<Respuesta<string>?>();

                    return respuestaExitosa?.Dato;
                }
            }
            catch (Exception ex)
            {
                throw new Exception($"Falla en obtención de Token: {ex.Message}");
            }
        }
    }
}
