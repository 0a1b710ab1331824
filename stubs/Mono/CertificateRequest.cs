// Sustituto de System.Security.Cryptography.X509Certificates.CertificateRequest para Mono 6.8,
// donde su constructor lanza PlatformNotSupportedException y GenerarCSR nunca obtiene una solicitud.
// Solo los miembros que llama GeneradorCertificado; BouncyCastle codifica y firma la solicitud PKCS#10.
using System.Collections.ObjectModel;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace System.Security.Cryptography.X509Certificates
{
    internal sealed class CertificateRequest
    {
        private readonly X500DistinguishedName sujeto;
        private readonly RSA clave;
        private readonly HashAlgorithmName algoritmoHash;

        /// <summary>
        /// Padding is ignored here and the request is always signed PKCS#1 v1.5, unlike .NET, which
        /// signs with the padding given.
        /// </summary>
        public CertificateRequest(X500DistinguishedName subjectName, RSA key, HashAlgorithmName hashAlgorithm, RSASignaturePadding padding)
        {
            sujeto = subjectName;
            clave = key;
            algoritmoHash = hashAlgorithm;
        }

        public Collection<X509Extension> CertificateExtensions { get; } = new Collection<X509Extension>();

        public byte[] CreateSigningRequest()
        {
            var parDeClaves = DotNetUtilities.GetRsaKeyPair(clave);

            var extensiones = new X509ExtensionsGenerator();
            foreach (X509Extension extension in CertificateExtensions)
                extensiones.AddExtension(new DerObjectIdentifier(extension.Oid.Value), extension.Critical, extension.RawData);

            var atributos = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensiones.Generate())));
            var firmador = new Asn1SignatureFactory(algoritmoHash.Name + "WITHRSA", parDeClaves.Private);

            // Los valores llegan entre comillas, con las de dentro dobladas, como los lee Windows; X509Name no admite
            // comillas dentro de un valor entrecomillado, así que cada valor pasa a su forma con '\'.
            string nombre = Regex.Replace(sujeto.Name, "\"((?:[^\"]|\"\")*)\"",
                valor => Regex.Replace(valor.Groups[1].Value.Replace("\"\"", "\""), "[\\\\,+\"<>;=]|^#", "\\$0"));

            return new Pkcs10CertificationRequest(firmador, new X509Name(nombre), parDeClaves.Public, atributos).GetDerEncoded();
        }
    }
}
