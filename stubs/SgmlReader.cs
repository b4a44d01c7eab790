// Stand-in for the SgmlReader package (Sgml.SgmlReader), which is not served here. It repairs the markup
// of InputStream into well-formed XML and hands it to a BCL XmlReader: elements left open are closed at
// their parent's end tag or at the end of the input, an end tag that closes nothing is dropped, and a bare
// '&' or '<' in text is escaped. Names keep their case.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Sgml
{
    public enum CaseFolding
    {
        None
    }

    public class SgmlReader : XmlReader
    {
        private static readonly Regex Markup = new Regex(@"<!--.*?-->|<!\[CDATA\[.*?\]\]>|<[!?][^<>]*>|<(/?)([A-Za-z_][\w.:-]*)(?:\s[^<>]*?)?(/?)>", RegexOptions.Singleline);
        private static readonly Regex BareAmpersand = new Regex(@"&(?!#\d+;|#x[0-9a-fA-F]+;|\w+;)");
        private XmlReader _reader;

        /// <summary>
        /// Ignored here. The real SgmlReader, given "HTML", uses its HTML DTD to know empty
        /// elements such as br; this reader leaves them open until the parent's end tag or the end
        /// of the input.
        /// </summary>
        public string DocType { get; set; }

        public WhitespaceHandling WhitespaceHandling { get; set; }

        /// <summary>
        /// Only None exists here, whereas the real reader's CaseFolding can also fold names to
        /// upper or lower case.
        /// </summary>
        public CaseFolding CaseFolding { get; set; }

        public TextReader InputStream { get; set; }

        private XmlReader Reader => _reader ?? (_reader = Create(new StringReader(Repair(InputStream.ReadToEnd())),
            new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, IgnoreWhitespace = WhitespaceHandling == WhitespaceHandling.None }));

        private static string Repair(string markup)
        {
            var result = new StringBuilder();
            var open = new Stack<string>();
            int textStart = 0;
            foreach (Match tag in Markup.Matches(markup))
            {
                AppendText(result, markup.Substring(textStart, tag.Index - textStart));
                textStart = tag.Index + tag.Length;
                string name = tag.Groups[2].Value;
                if (name.Length == 0 || tag.Groups[3].Length > 0)
                {
                    result.Append(tag.Value);
                }
                else if (tag.Groups[1].Length == 0)
                {
                    open.Push(name);
                    result.Append(tag.Value);
                }
                else if (open.Contains(name))
                {
                    while (open.Peek() != name)
                        result.Append("</").Append(open.Pop()).Append('>');
                    result.Append("</").Append(open.Pop()).Append('>');
                }
            }
            AppendText(result, markup.Substring(textStart));
            while (open.Count > 0)
                result.Append("</").Append(open.Pop()).Append('>');
            return result.ToString();
        }

        private static void AppendText(StringBuilder result, string text)
        {
            result.Append(BareAmpersand.Replace(text, "&amp;").Replace("<", "&lt;"));
        }

        public override int AttributeCount => Reader.AttributeCount;
        public override string BaseURI => Reader.BaseURI;
        public override int Depth => Reader.Depth;
        public override bool EOF => Reader.EOF;
        public override bool IsEmptyElement => Reader.IsEmptyElement;
        public override string LocalName => Reader.LocalName;
        public override string NamespaceURI => Reader.NamespaceURI;
        public override XmlNameTable NameTable => Reader.NameTable;
        public override XmlNodeType NodeType => Reader.NodeType;
        public override string Prefix => Reader.Prefix;
        public override ReadState ReadState => Reader.ReadState;
        public override string Value => Reader.Value;
        public override string GetAttribute(int i) => Reader.GetAttribute(i);
        public override string GetAttribute(string name) => Reader.GetAttribute(name);
        public override string GetAttribute(string name, string namespaceURI) => Reader.GetAttribute(name, namespaceURI);
        public override string LookupNamespace(string prefix) => Reader.LookupNamespace(prefix);
        public override bool MoveToAttribute(string name) => Reader.MoveToAttribute(name);
        public override bool MoveToAttribute(string name, string ns) => Reader.MoveToAttribute(name, ns);
        public override bool MoveToElement() => Reader.MoveToElement();
        public override bool MoveToFirstAttribute() => Reader.MoveToFirstAttribute();
        public override bool MoveToNextAttribute() => Reader.MoveToNextAttribute();
        public override bool Read() => Reader.Read();
        public override bool ReadAttributeValue() => Reader.ReadAttributeValue();
        public override void ResolveEntity() => Reader.ResolveEntity();
    }
}
