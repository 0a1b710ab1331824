// Sustituto de System.Security.Cryptography.X509Certificates.X500DistinguishedName para Mono 6.8,
// que rechaza STREET ("Unknown attribute 'STREET'"). Guarda el nombre tal como lo escribe GetSubjectName;
// el sustituto de CertificateRequest lo entrega a X509Name de BouncyCastle, que conoce STREET, T y las claves OID.
namespace System.Security.Cryptography.X509Certificates
{
    internal sealed class X500DistinguishedName
    {
        public X500DistinguishedName(string distinguishedName)
        {
            Name = distinguishedName;
        }

        public string Name { get; }
    }
}
