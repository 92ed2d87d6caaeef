using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace FirmadorFacturae
{
    /// <summary>
    ///     Signs an XML document with an enveloped signature made with the loaded certificate.
    /// </summary>
    class Signador
    {
        private X509Certificate2 certificatSignatura;

        public bool CarregaCertificatArxiu(string arxiu, string clau)
        {
            // An unreadable file and a wrong password both give false instead of an exception.
            try
            {
                certificatSignatura = new X509Certificate2(arxiu, clau);
            }
            catch (Exception)
            {
                return false;
            }

            return certificatSignatura.HasPrivateKey;
        }

        public bool CarregaCertificatMagazem(string hash)
        {
            X509Store magatzem = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            magatzem.Open(OpenFlags.ReadOnly);

            try
            {
                foreach (X509Certificate2 certificat in magatzem.Certificates)
                {
                    // No thumbprint is empty, so the empty one of a cancelled selection finds nothing.
                    if (certificat.HasPrivateKey
                        && string.Equals(certificat.Thumbprint, hash, StringComparison.OrdinalIgnoreCase))
                    {
                        certificatSignatura = certificat;
                        return true;
                    }
                }
            }
            finally
            {
                magatzem.Close();
            }

            return false;
        }

        public void SignaDocument(string origen, string desti)
        {
            XmlDocument document = new XmlDocument();
            document.PreserveWhitespace = true;
            document.Load(origen);

            Reference referencia = new Reference("");
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());

            KeyInfo informacio_clau = new KeyInfo();
            informacio_clau.AddClause(new KeyInfoX509Data(certificatSignatura));

            SignedXml signatura = new SignedXml(document);
            signatura.SigningKey = certificatSignatura.PrivateKey;
            signatura.AddReference(referencia);
            signatura.KeyInfo = informacio_clau;
            signatura.ComputeSignature();

            document.DocumentElement.AppendChild(document.ImportNode(signatura.GetXml(), true));
            document.Save(desti);
        }
    }
}
