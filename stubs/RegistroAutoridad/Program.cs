// Sustituto de la API de la autoridad de registro (producción: https://registro.autoridad.example/api),
// que no se alcanza desde aquí. Atiende solo lo que llaman los servicios de Infraestructura:
// el token del operador, las solicitudes de un correo y la emisión del certificado por la CA
// "PKI Services Sub CA Class I", cuya clave se genera al arrancar. Los datos están en datos.json.
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json.Nodes;
using Microsoft.IdentityModel.Tokens;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://localhost:5080");
var app = builder.Build();

JsonNode datos = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "datos.json")))!;
var claveFirma = new SigningCredentials(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256);
var tokensEmitidos = new ConcurrentDictionary<string, string>();

using RSA claveCA = RSA.Create(2048);
var solicitudCA = new CertificateRequest("CN=PKI Services Sub CA Class I", claveCA, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
solicitudCA.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
using X509Certificate2 certificadoCA = solicitudCA.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(5));

IResult ErrorBack(string titulo, string detalle) =>
    Results.BadRequest(new { errors = new[] { new { status = 400, title = titulo, detail = detalle } } });

bool Autorizado(HttpRequest peticion)
{
    string cabecera = peticion.Headers.Authorization.ToString();
    return cabecera.StartsWith("Bearer ") && tokensEmitidos.ContainsKey(cabecera.Substring(7));
}

app.MapPost("/api/Token", (Credencial credencial) =>
{
    JsonNode operador = datos["Operador"]!;
    if (credencial.Usuario != (string?)operador["Usuario"] || credencial.Clave != (string?)operador["Clave"])
        return ErrorBack("Credenciales inválidas", "Usuario o clave incorrectos");

    var jwt = new JwtSecurityToken("RegistroAutoridad", "GenCertificadosLocales",
        new[] { new Claim(JwtRegisteredClaimNames.Sub, credencial.Usuario), new Claim("role", (string)operador["Rol"]!) },
        expires: DateTime.UtcNow.AddHours(8), signingCredentials: claveFirma);
    string token = new JwtSecurityTokenHandler().WriteToken(jwt);
    tokensEmitidos[token] = credencial.Usuario;
    return Results.Ok(new { dato = token });
});

app.MapGet("/api/SolicitudCreacionCertificado/correo/{correo}", (string correo, HttpRequest peticion) =>
{
    if (!Autorizado(peticion))
        return Results.Unauthorized();

    var solicitudes = datos["Solicitudes"]!.AsArray()
        .Where(s => ((string?)s!["Correo"] ?? "").Split(';').Any(c => c.Trim().Equals(correo, StringComparison.OrdinalIgnoreCase)))
        .ToList();
    return solicitudes.Count == 0
        ? ErrorBack("Sin solicitudes", $"No hay solicitudes de certificado para {correo}")
        : Results.Ok(new { dato = solicitudes });
});

app.MapPost("/api/Certificado/factura", (CertificadoBase certificado, HttpRequest peticion) =>
{
    if (!Autorizado(peticion))
        return Results.Unauthorized();

    try
    {
        var solicitud = CertificateRequest.LoadSigningRequest(Convert.FromBase64String(certificado.Csr ?? ""), HashAlgorithmName.SHA256,
            CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions, RSASignaturePadding.Pkcs1);
        byte[] serie = RandomNumberGenerator.GetBytes(16);
        serie[0] &= 0x7F;
        using X509Certificate2 emitido = solicitud.Create(certificadoCA, DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddYears(1), serie);
        return Results.Ok(new { dato = Convert.ToBase64String(emitido.RawData) });
    }
    catch (Exception ex)
    {
        return Results.Text($"CSR no válido: {ex.Message}", statusCode: 400);
    }
});

app.Run();

record Credencial(string Usuario, string Clave);
record CertificadoBase(string? Csr);
