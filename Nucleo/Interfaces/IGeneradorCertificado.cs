/*
 * Declares clearing keys, building a CSR string from certificate data, and asynchronous
 * certificate creation with a token.
 */
using GeneradorCertificadoLocal.Nucleo.Modelos;
namespace GeneradorCertificadoLocal.Nucleo.Interfaces;

public interface IGeneradorCertificado
{
    void BorrarClaves();
    string GenerarCSR(CertificadoBase datos);
    Task CrearCertificado(CertificadoBase datos, string token);
}
