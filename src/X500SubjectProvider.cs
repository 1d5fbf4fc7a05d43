/*
 * Reads the signer certificate of an Authenticode-signed file and returns its subject name, but
 * only when the certificate chain verifies. A missing file, an unsigned file or a failed chain
 * check yields null.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.IO;

namespace BradaNex {
    public class X500SubjectProvider : IX500SubjectProvider {
        public string FileName { get; set; }

        public string X500Subject {
            get {
                string returnString = null;
                X509Certificate x509v1 = null;
                
                try {
                    if (File.Exists(FileName))
                        x509v1 = X509Certificate.CreateFromSignedFile(FileName);
                } catch (System.Security.Cryptography.CryptographicException ce) {
                    // ah, we expect them for unsigned files.
                    if (!ce.Message.StartsWith("Cannot find the requested object.")) throw;
                }

                if (x509v1 != null) {
                    X509Certificate2 x509v2 = new X509Certificate2(x509v1);
                    // Verify checks the certificate chain against the machine's trust settings; if
                    // the chain does not validate, the subject stays null.
                    if (x509v2.Verify()) {
                        returnString = x509v2.SubjectName.Name;
                    }

                }
                return returnString;
            }
        }
    }
}
