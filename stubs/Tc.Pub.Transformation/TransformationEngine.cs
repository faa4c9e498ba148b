// Stand-in for the Tc.Pub transformation engine.
using System.IO;
using System.Xml;
using System.Xml.Xsl;

namespace Tc.Pub.Transformation
{
    public class TransformationEngine
    {
        public string SourceMap { get; set; }
        public string DestMap { get; set; }
        public string SourceFormat { get; set; }
        public string DestFormat { get; set; }
        public string SourceData { get; set; }
        public string DestData { get; private set; }

        public void Transform()
        {
            var document = new XmlDocument();
            document.LoadXml(SourceData);
            foreach (var map in new[] { SourceMap, DestMap })
            {
                var xslt = new XslCompiledTransform();
                xslt.Load(XmlReader.Create(new StringReader(map)));
                var result = new XmlDocument();
                using var writer = result.CreateNavigator().AppendChild();
                xslt.Transform(document, writer);
                document = result;
            }
            DestData = document.OuterXml;
        }
    }
}
