/*
 * An XmlDocument that loads the given file on construction and keeps its path. Its helpers look up
 * the first node matching an XPath expression.
 */
using System.Xml;


namespace Meter3349W
{
    public class XmlFiles : XmlDocument
    {
        private string _xmlFileName;

        public string XmlFileName
        {
            set
            { _xmlFileName = value; }
            get
            { return _xmlFileName; }
        }

        public XmlFiles(string xmlFile)
        {
            this.XmlFileName = xmlFile;
            // Load throws if the file is missing or not well-formed XML, so no instance exists
            // without a loaded document.
            this.Load(xmlFile);
        }

        public XmlNode FindNode(string xPath)
        {
            XmlNode xNode = this.SelectSingleNode(xPath);
            // Returns null when nothing matches the path.
            return xNode;
        }


        /// <summary>
        /// 根据节点的路径返回节点的值
        /// </summary>
        /// <param name="xPath">节点路径</param>
        public string GetNodeValue(string xPath)
        {
            XmlNode xNode = this.SelectSingleNode(xPath);
            // Unlike FindNode, this reads the match directly, so a path that matches nothing
            // throws NullReferenceException; GetNodeList behaves the same way.
            return xNode.InnerText;
        }
        /// <summary>
        /// 根据节点的路径返回节点子节点
        /// </summary>
        /// <param name="xPath">节点路径</param>
        public XmlNodeList GetNodeList(string xPath)
        {
            XmlNode xxNode = this.SelectSingleNode(xPath);
            XmlNodeList xNodeList = xxNode.ChildNodes;
            return xNodeList;
        }

    }
}
