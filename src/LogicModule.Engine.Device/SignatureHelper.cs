using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

using SharpCompress.Archives.Zip;

namespace LogicModule.SignatureHelper
{
    /// <summary>
    /// Checks the logic note of a node package. The note is an XML document naming each packaged file with the
    /// base64 SHA-256 digest of its content, signed as a whole (enveloped XML-DSig signature, signer certificate in
    /// its KeyInfo):
    /// <code>
    /// &lt;LogicNote&gt;
    ///   &lt;File Name="Manifest.json" Digest="..." /&gt;
    ///   &lt;File Name="Vendor.Nodes.dll" Digest="..." /&gt;
    ///   &lt;Signature xmlns="http://www.w3.org/2000/09/xmldsig#"&gt;...&lt;/Signature&gt;
    /// &lt;/LogicNote&gt;
    /// </code>
    /// </summary>
    public static class SignatureHelper
    {
        /// <summary>
        /// The note's own entry name. It is skipped in the digest check because the note cannot
        /// hold its own digest.
        /// </summary>
        private const string SignatureFileName = "Signed.xml";

        /// <summary>The result of a signature check.</summary>
        public enum CheckStatus
        {
            /// <summary>The note is signed under the root and every packaged file matches its digest.</summary>
            Ok,

            /// <summary>The note is unreadable or unsigned, its signature does not verify, or the packaged files differ from those it names.</summary>
            SignatureInvalid,

            /// <summary>The signer's certificate does not chain to the root certificate.</summary>
            CertificateInvalid,

            /// <summary>The root certificate cannot be read.</summary>
            RootCertificateMissing
        }

        /// <summary>
        /// Checks the logic note <paramref name="signature"/> of the package <paramref name="zipArchive"/> against the root certificate.
        /// </summary>
        /// <param name="zipArchive">The node package.</param>
        /// <param name="signature">The logic note; it is disposed.</param>
        /// <param name="rootCertificatePath">The path to the root certificate the signer's certificate must chain to.</param>
        /// <param name="developerInfo">The signer's subject attributes by their rendered key (e.g. OID.2.5.4.41 = developer id), when the signature verifies.</param>
        /// <returns>The result of the check.</returns>
        public static CheckStatus CheckSignature(ZipArchive zipArchive, Stream signature, string rootCertificatePath, out Dictionary<string, string> developerInfo)
        {
            // Set before any return, so it stays null for every status other than Ok.
            developerInfo = null;
            if (zipArchive == null)
            {
                throw new ArgumentNullException("zipArchive");
            }

            X509Certificate2 root;
            try
            {
                // Any failure to read the certificate, including a null or empty path, is reported
                // as a status rather than thrown.
                root = new X509Certificate2(rootCertificatePath);
            }
            catch (Exception e) when (e is CryptographicException || e is IOException || e is ArgumentException)
            {
                return CheckStatus.RootCertificateMissing;
            }

            // PreserveWhitespace keeps the text the signature was made over; changed whitespace
            // would alter the canonical form and fail verification. A null resolver fetches no
            // external DTDs or entities.
            XmlDocument note = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            using (signature)
            {
                try
                {
                    note.Load(signature);
                }
                catch (XmlException)
                {
                    return CheckStatus.SignatureInvalid;
                }
            }

            X509Certificate2 signer;
            List<X509Certificate2> certificates;
            if (!VerifySignature(note, out signer, out certificates))
            {
                return CheckStatus.SignatureInvalid;
            }

            X509Chain chain = new X509Chain();
            // Revocation is not checked. An unknown authority is allowed so the chain may end at a
            // root outside the machine store. The thumbprint comparison below then requires that
            // this end is exactly the configured root.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
            chain.ChainPolicy.ExtraStore.Add(root);
            chain.ChainPolicy.ExtraStore.AddRange(certificates.ToArray());
            if (!chain.Build(signer) || chain.ChainElements[chain.ChainElements.Count - 1].Certificate.Thumbprint != root.Thumbprint)
            {
                return CheckStatus.CertificateInvalid;
            }

            // Files are checked only after signature and chain pass, so the digests come from a
            // verified note.
            if (!FilesMatchDigests(zipArchive, note))
            {
                return CheckStatus.SignatureInvalid;
            }

            developerInfo = GetSubjectAttributes(signer);
            return CheckStatus.Ok;
        }

        private static bool VerifySignature(XmlDocument note, out X509Certificate2 signer, out List<X509Certificate2> certificates)
        {
            signer = null;
            certificates = new List<X509Certificate2>();

            // Only direct children of the root count, and exactly one Signature element must be
            // present.
            XmlElement[] signatures = note.DocumentElement.ChildNodes.OfType<XmlElement>()
                .Where(e => e.LocalName == "Signature" && e.NamespaceURI == SignedXml.XmlDsigNamespaceUrl).ToArray();
            if (signatures.Length != 1)
            {
                return false;
            }

            SignedXml signedXml = new SignedXml(note);
            try
            {
                signedXml.LoadXml(signatures[0]);
            }
            catch (CryptographicException)
            {
                return false;
            }

            // The one reference must cover the whole note.
            if (signedXml.SignedInfo.References.Count != 1 || ((Reference)signedXml.SignedInfo.References[0]).Uri != string.Empty)
            {
                return false;
            }

            foreach (KeyInfoX509Data data in signedXml.KeyInfo.OfType<KeyInfoX509Data>().Where(d => d.Certificates != null))
            {
                certificates.AddRange(data.Certificates.OfType<X509Certificate2>());
            }

            // The signer's certificate comes first, further certificates are intermediates.
            if (certificates.Count == 0)
            {
                return false;
            }

            signer = certificates[0];
            try
            {
                // true verifies the signature value only; certificate trust is settled by the
                // chain built in CheckSignature.
                return signedXml.CheckSignature(signer, true);
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private static bool FilesMatchDigests(ZipArchive zipArchive, XmlDocument note)
        {
            Dictionary<string, string> digests = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (XmlElement file in note.DocumentElement.ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == "File"))
            {
                // Backslashes are folded to slashes so names match zip keys either way. An empty
                // or repeated name makes the note invalid.
                string name = file.GetAttribute("Name").Replace('\\', '/');
                if (name.Length == 0 || digests.ContainsKey(name))
                {
                    return false;
                }

                digests.Add(name, file.GetAttribute("Digest"));
            }

            // Every entry must be named with a matching digest, and count must equal the number of
            // names, so each named file must exist. Example: three names but only two files beside
            // Signed.xml gives 2 ≠ 3, which is invalid.
            int count = 0;
            foreach (ZipArchiveEntry entry in zipArchive.Entries.Where(e => !e.IsDirectory))
            {
                string name = entry.Key.Replace('\\', '/');
                // Only a note at the archive root is skipped; a Signed.xml in a subfolder must be
                // listed like any other file.
                if (name == SignatureFileName)
                {
                    continue;
                }

                string digest;
                // Digests are compared as exact, case-sensitive base64 strings.
                if (!digests.TryGetValue(name, out digest) || digest != ComputeDigest(entry))
                {
                    return false;
                }

                count++;
            }

            return count == digests.Count;
        }

        private static string ComputeDigest(ZipArchiveEntry entry)
        {
            using (Stream stream = entry.OpenEntryStream())
            using (SHA256 sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(stream));
            }
        }

        private static Dictionary<string, string> GetSubjectAttributes(X509Certificate2 certificate)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            // Gives one attribute per line, without quotes. Lines with no '=' or beginning with
            // '=' are skipped, and a repeated key keeps the last value.
            string subject = certificate.SubjectName.Decode(X500DistinguishedNameFlags.UseNewLines | X500DistinguishedNameFlags.DoNotUseQuotes);
            foreach (string line in subject.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int separator = line.IndexOf('=');
                if (separator > 0)
                {
                    attributes[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).Trim();
                }
            }

            return attributes;
        }
    }
}
