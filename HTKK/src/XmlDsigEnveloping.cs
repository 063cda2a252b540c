using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace CA
{
    /// <summary>
    /// XML digital signature (XML-DSig) of the element marked id="_NODE_TO_SIGN": the signature,
    /// made with the certificate's private key, goes into an element of the given name appended to
    /// the document element, beside the signed element.
    /// </summary>
    public class XmlDsigEnveloping
    {
        private readonly bool includeCertificate;

        /// <param name="_includeCertificate">Whether the signature carries the signer's certificate (KeyInfo), so a reader can check it without the certificate.</param>
        public XmlDsigEnveloping(bool _includeCertificate)
        {
            includeCertificate = _includeCertificate;
        }

        /// <summary>
        /// Signs the element with id "_NODE_TO_SIGN" (canonicalised alone, exclusive C14N, so it
        /// verifies the same once moved into another document) and returns the document with the
        /// signature appended in an element named signatureTag.
        /// </summary>
        public string SignXml(XmlDocument doc, X509Certificate2 cert, string signatureTag)
        {
            SignedXml signedXml = new SignedXml(doc);
            signedXml.SigningKey = cert.PrivateKey;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            Reference reference = new Reference("#_NODE_TO_SIGN");
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signedXml.AddReference(reference);
            if (includeCertificate)
            {
                KeyInfo keyInfo = new KeyInfo();
                keyInfo.AddClause(new KeyInfoX509Data(cert));
                signedXml.KeyInfo = keyInfo;
            }
            signedXml.ComputeSignature();

            XmlElement signatureNode = doc.CreateElement(signatureTag, doc.DocumentElement.NamespaceURI);
            signatureNode.AppendChild(doc.ImportNode(signedXml.GetXml(), true));
            doc.DocumentElement.AppendChild(signatureNode);
            return doc.OuterXml;
        }
    }
}
