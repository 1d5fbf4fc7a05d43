/*
 * Accepts a file only when its verified signing certificate's subject contains an RDN exactly
 * equal to "CN=" plus the configured name. The subject provider supplies the subject string, and
 * an empty subject or an undecodable one fails.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BradaNex {
    public class X500NameScreener : IFileScreener {

        public const string X500ScreenerName = "X500CommonName";
        
        private IX500SubjectProvider _subjectProviderDep;
        private string _screenToName;

        public X500NameScreener(string screenToName, IX500SubjectProvider subjectProvider) {
            // Example: the name "Example Signer" is stored as "CN=Example Signer" for comparison
            // with each decoded RDN.
            _screenToName = "CN=" + screenToName;
            _subjectProviderDep = subjectProvider;
        }

        public string ScreeningName {
            get {
                return X500ScreenerName;
            }
        }

        public Boolean IsValid(string fileName) {
            // The provider is stateful, so FileName must be set before X500Subject is read.
            _subjectProviderDep.FileName = fileName;
            string subject = _subjectProviderDep.X500Subject;

            return !string.IsNullOrEmpty(subject) 
                && subjectHasName(subject);

        }

        private bool subjectHasName(string subject) {
            string[] rdns;
            try {
                // UseNewLines puts each RDN on its own line. Example: a subject holding CN=Example
                // and O=Org splits into "CN=Example" and "O=Org".
                rdns = new X500DistinguishedName(subject)
                    .Decode(X500DistinguishedNameFlags.UseNewLines)
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            } catch (CryptographicException) {
                return false;
            }
            // The match is ordinal and case-sensitive after trimming spaces, so "cn=Example"
            // fails.
            return rdns.Any(rdn => string.Equals(rdn.Trim(), _screenToName, StringComparison.Ordinal));
        }
    }
}
