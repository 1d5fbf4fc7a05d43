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
            Boolean parsed = false;
            string theString = string.Empty;
            ParsedResult = null;
            ParsedOK = false;

            try {
                using (StringReader theReader = new StringReader(input)) {
                    using (XmlTextReader xmlReader = new XmlTextReader(theReader)) {
                        xmlReader.XmlResolver = null;
                        while (xmlReader.Read()) {
                            if ((xmlReader.NodeType == XmlNodeType.Element) && xmlReader.ReadToDescendant("download")) {
                                if (xmlReader.ReadToDescendant("item")) {
                                    if (xmlReader.MoveToAttribute("href")) {
                                        theString = xmlReader.ReadContentAsString();
                                    }
                                    xmlReader.Close();
                                    break;
                                }
                            }
                        }
                    }
                }
            } catch (System.Xml.XmlException) {
                parsed = true; // we'll drop out and ParseOK will be false.
            }

            if (!parsed)
                if (!string.IsNullOrEmpty(theString)) {
                    Uri srcUri = null;
                    if (Uri.TryCreate(theString, UriKind.Absolute, out srcUri)) {
                        ParsedResult = srcUri;
                        ParsedOK = true;
                    }
                }
        }

        #endregion
    }
}
