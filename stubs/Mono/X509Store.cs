// Sustituto de System.Security.Cryptography.X509Certificates.X509Store para Mono 6.8, cuyo almacén
// guarda solo la parte pública: un certificado añadido con su clave privada vuelve sin HasPrivateKey.
// Este guarda cada certificado con su clave en un .pfx, en una carpeta por ubicación y almacén
// bajo los datos de aplicación del usuario. Solo los miembros que llaman los servicios.
namespace System.Security.Cryptography.X509Certificates
{
    internal sealed class X509Store : IDisposable
    {
        private readonly string carpeta;

        public X509Store(StoreName storeName, StoreLocation storeLocation)
        {
            carpeta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "GenCertificadosLocales", "Almacen", storeLocation.ToString(), storeName.ToString());
        }

        public X509Certificate2Collection Certificates { get; } = new X509Certificate2Collection();

        public void Open(OpenFlags flags)
        {
            Directory.CreateDirectory(carpeta);
            Certificates.Clear();
            foreach (string archivo in Directory.GetFiles(carpeta, "*.pfx"))
                Certificates.Add(new X509Certificate2(File.ReadAllBytes(archivo), "", X509KeyStorageFlags.Exportable));
        }

        public void Add(X509Certificate2 certificate)
        {
            File.WriteAllBytes(Path.Combine(carpeta, certificate.Thumbprint + ".pfx"), certificate.Export(X509ContentType.Pfx, ""));
            Certificates.Add(certificate);
        }

        public void Dispose()
        {
        }
    }
}
