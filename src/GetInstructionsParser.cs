/*
 * Extracts a download URI from an XML instruction string: it finds the first item element under a
 * download element and reads its href attribute. Parse clears the previous result, then sets
 * ParsedResult and ParsedOK only when that href is an absolute URI. Malformed XML or a missing or
 * relative href leaves ParsedOK false and ParsedResult null.
 */
using System;
using System.Xml;
using System.IO;

namespace BradaNex {
    public class GetInstructionsParser : IGetInstructionsParser {

        public GetInstructionsParser() {
            ParsedResult = null;
            ParsedOK = false;
        }

        public Uri ParsedResult { get; set; }

        public bool ParsedOK { get; set; }

        #region IGetInstructionsParser Members

        public void Parse(string input) {
            Boolean parseFailed = false;
            string href = string.Empty;
            ParsedResult = null;
            ParsedOK = false;

            try {
                using (StringReader theReader = new StringReader(input)) {
                    using (XmlTextReader xmlReader = new XmlTextReader(theReader)) {
                        // With no resolver, DTDs or external entities referenced by the input are
                        // not fetched.
                        xmlReader.XmlResolver = null;
                        while (xmlReader.Read()) {
                            // ReadToDescendant searches only inside the current element; if no
                            // download element is found there, the loop continues with the next
                            // node.
                            if ((xmlReader.NodeType == XmlNodeType.Element) && xmlReader.ReadToDescendant("download")) {
                                if (xmlReader.ReadToDescendant("item")) {
                                    if (xmlReader.MoveToAttribute("href")) {
                                        href = xmlReader.ReadContentAsString();
                                    }
                                    xmlReader.Close();
                                    // Stops reading after the first download/item pair, so later
                                    // items in the document are ignored.
                                    break;
                                }
                            }
                        }
                    }
                }
            } catch (System.Xml.XmlException) {
                parseFailed = true; // we'll drop out and ParsedOK will be false.
            }

            if (!parseFailed)
                if (!string.IsNullOrEmpty(href)) {
                    Uri srcUri = null;
                    // A relative value such as "s.exe" fails here, leaving ParsedOK false even
                    // though href was found.
                    if (Uri.TryCreate(href, UriKind.Absolute, out srcUri)) {
                        ParsedResult = srcUri;
                        ParsedOK = true;
                    }
                }
        }

        #endregion
    }
}
