/*
 * xUnit tests for the key-container helper and CSR generation. They check that a container key
 * persists until deleted and that a CSR without a common name is rejected. They also decode a full
 * CSR with BouncyCastle and check its signature, subject attributes, email extension and public
 * key. Its key must be the one stored in "MiContenedor".
 */
using GeneradorCertificadoLocal.Infraestructura.Servicios;
using GeneradorCertificadoLocal.Infraestructura.Utilidades;
using GeneradorCertificadoLocal.Nucleo.Modelos;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Xunit;

// Las pruebas comparten el contenedor "MiContenedor" y el almacén del usuario: una a la vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GeneradorCertificadoLocal.Pruebas
{
    public class PruebasGeneradorCertificado
    {
        [Fact]
        public async Task GestorAlmacenDeClaves_ConservaLaClaveDelContenedorHastaBorrarla()
        {
            // Two reads returning the same modulus show that the stored key is reused rather than
            // regenerated on each read.
            await GestorAlmacenDeClaves.GenKey_SaveInContainerAsync("ContenedorPruebas");
            byte[] modulo = GestorAlmacenDeClaves.GetKeyFromContainer("ContenedorPruebas").Modulus;
            Assert.Equal(modulo, GestorAlmacenDeClaves.GetKeyFromContainer("ContenedorPruebas").Modulus);

            GestorAlmacenDeClaves.DeleteKeyFromContainer("ContenedorPruebas");
            // After deletion the test expects a read to return a different key, not the deleted
            // one.
            Assert.NotEqual(modulo, GestorAlmacenDeClaves.GetKeyFromContainer("ContenedorPruebas").Modulus);
        }

        [Fact]
        public void GenerarCSR_SinNombreComun_Falla()
        {
            var datos = new CertificadoBase { Organizacion = "Ejemplo S.A.S.", Correo = "ana.perez@ejemplo.co" };

            // Assert.Throws matches the exact type, so the generator must throw Exception itself,
            // not a subclass.
            var ex = Assert.Throws<Exception>(() => new GeneradorCertificado().GenerarCSR(datos));
            Assert.Equal("El (CN=) es imprescindible!", ex.Message);
        }

        [Fact]
        public void GenerarCSR_DevuelveSolicitudFirmadaConSujetoCorreoYClaveDelContenedor()
        {
            var datos = new CertificadoBase
            {
                NombreComun = "Ana Pérez", Organizacion = "Ejemplo \"Uno\", S.A.S.", Calle = "Calle 10 # 20-30", Titulo = "Ingeniera",
                Localidad = "Bogotá", Estado = "Cundinamarca", Nombre = "Ana", Apellido = "Pérez", SerialNumber = "52123456",
                Pais = "CO", Area = "Finanzas", Cargo = "Gerente", OrganizacionId = "nit-900123456", Correo = "ana.perez@ejemplo.co"
            };

            // GenerarCSR returns the DER request as base64.
            var solicitud = new Pkcs10CertificationRequest(Convert.FromBase64String(new GeneradorCertificado().GenerarCSR(datos)));

            Assert.True(solicitud.Verify());
            X509Name sujeto = solicitud.GetCertificationRequestInfo().Subject;
            // The expected values encode the mapping. O, Street, T, L, ST, GivenName, Surname and
            // UniqueIdentifier are uppercased; CN, SerialNumber and C keep their input. Area and
            // Cargo both become OU, and OrganizacionId becomes UniqueIdentifier. The quoted,
            // comma-bearing organization must survive encoding intact.
            var esperados = new (DerObjectIdentifier, string)[]
            {
                (X509Name.CN, "Ana Pérez"), (X509Name.O, "EJEMPLO \"UNO\", S.A.S."), (X509Name.Street, "CALLE 10 # 20-30"), (X509Name.T, "INGENIERA"),
                (X509Name.L, "BOGOTÁ"), (X509Name.ST, "CUNDINAMARCA"), (X509Name.GivenName, "ANA"), (X509Name.Surname, "PÉREZ"),
                (X509Name.SerialNumber, "52123456"), (X509Name.C, "CO"), (X509Name.OU, "Finanzas"), (X509Name.OU, "Gerente"),
                (X509Name.UniqueIdentifier, "NIT-900123456")
            };
            // Contains ignores attribute order and extra values.
            foreach (var (oid, valor) in esperados)
                Assert.Contains(valor, sujeto.GetValueList(oid));

            X509Extension san = solicitud.GetRequestedExtensions().GetExtension(X509Extensions.SubjectAlternativeName);
            Assert.True(san.IsCritical);
            // The subject alternative name must be critical and hold exactly one entry, an rfc822
            // email equal to Correo.
            GeneralName correo = Assert.Single(GeneralNames.GetInstance(san.GetParsedValue()).GetNames());
            Assert.Equal(GeneralName.Rfc822Name, correo.TagNo);
            Assert.Equal("ana.perez@ejemplo.co", correo.Name.ToString());

            // Sign 1 reads the container's big-endian modulus as unsigned, so it compares equal to
            // BouncyCastle's key.
            var modulo = new BigInteger(1, GestorAlmacenDeClaves.GetKeyFromContainer("MiContenedor").Modulus);
            Assert.Equal(modulo, ((RsaKeyParameters)solicitud.GetPublicKey()).Modulus);
        }
    }
}
