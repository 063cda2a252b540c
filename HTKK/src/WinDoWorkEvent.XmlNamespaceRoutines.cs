/*
 * Helpers for reading and writing declaration XML, plus static state that the other WinDoWorkEvent
 * parts share. One helper rebuilds an XElement tree without namespaces. Another picks the node of
 * an imported document that best fits a sheet, scoring candidates with the two path helpers. Two
 * more work on XML for export. One removes xsi:nil="true" from elements that hold text, and one
 * rebuilds an XmlNode tree inside a single target namespace. strSession is set once per run and
 * read by GetPrefix for every barcode header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using TAX.HTKK.Utilities.Entity;
using TAX.HTKK.Utilities.Core;

namespace HTKK
{
    public partial class WinDoWorkEvent
    {

        private static string soLanTT = "";
        public static int firstSheetErr = -1;

        #region TEST THAY DOI CODE KET XUAT XML
        /// <summary>
        /// Rebuilds the element recursively under its local name only. Namespace declarations are
        /// dropped and other attributes keep their local names, so &lt;a:Tk xmlns:a="u" a:x="1"&gt;
        /// becomes &lt;Tk x="1"&gt;. Text, comments and other non-element nodes are passed along as
        /// they are.
        /// </summary>
        private static XElement RemoveXmlNamespaces(XElement element)
        {
                return new XElement(element.Name.LocalName, new object[]
                                                                {
                                                                from attribute in element.Attributes()
                                                                where !attribute.IsNamespaceDeclaration
                                                                select new XAttribute(attribute.Name.LocalName, attribute.Value), from node in element.Nodes()
                                                                    select ((node as XElement) != null ?
                                                                             RemoveXmlNamespaces((XElement)node)
                                                                             : node)
                                                                });
        }

        /// <summary>
        /// Gathers the sheet's paths: static cell paths that contain "/", table paths and the
        /// sheet's XMLnode. Each node named after the first segment of some path becomes a
        /// candidate. A candidate scores one point for each path with that first segment whose rest
        /// resolves beneath it. The highest score wins. With no paths the root is returned; with no
        /// candidates it is null.
        /// </summary>
        private static XmlNode GetImportSheetNode(XmlNode xmlRoot, HTKKCMCSheetInfo sheetInfo)
        {
                List<string> pathNodes = new List<string>();
                if (sheetInfo.StaticCells != null)
                {
                    pathNodes.AddRange(sheetInfo.StaticCells.Where<HTKKCMCCellInfo>(cell =>
                    {
                        if (cell != null && !string.IsNullOrEmpty(cell.Path))
                        {
                            return cell.Path.Trim().Length > 0 && cell.Path.Contains("/");
                        }

                        return false;
                    }).Select<HTKKCMCCellInfo, string>(cell => cell.Path));
                }
                if (sheetInfo.Tables != null)
                {
                    pathNodes.AddRange(sheetInfo.Tables.Where<HTKKCMCTableInfo>(table =>
                    {
                        if (table != null && !string.IsNullOrEmpty(table.TablePath))
                        {
                            return table.TablePath.Trim().Length > 0;
                        }

                        return false;
                    }).Select<HTKKCMCTableInfo, string>(table => table.TablePath));
                }

                if (!string.IsNullOrEmpty(sheetInfo.XMLnode) && sheetInfo.XMLnode.Trim().Length > 0)
                {
                    pathNodes.Add(sheetInfo.XMLnode);
                }

                if (pathNodes.Count == 0)
                {
                   return  xmlRoot;
                }

                XmlNode topNode = null;
                int topScore = -1;
                IEnumerable<string> rootTagNameList = pathNodes.Select<string, string>(GetFirstXmlPathNode).Where(name => !string.IsNullOrEmpty(name)).Distinct();

                foreach (string rootTagName in rootTagNameList)
                {
                    var xmlNodes = new List<XmlNode>();

                    if (xmlRoot.Name == rootTagName)
                    {
                        xmlNodes.Add(xmlRoot);
                    }

                    XmlNodeList childNodes = xmlRoot.SelectNodes(".//*");
                    if (childNodes != null)
                    {
                        foreach (XmlNode node in childNodes)
                        {
                            if (node.Name == rootTagName)
                            {
                                xmlNodes.Add(node);
                            }
                        }
                    }

                    foreach (XmlNode node in xmlNodes)
                    {
                        int matchScore = 0;

                        foreach (string xmlPath in pathNodes)
                        {
                            if (GetFirstXmlPathNode(xmlPath) != node.Name)
                            {
                                continue;
                            }

                            string formatedXmlPath = RemoveFirstXmlPathNode(xmlPath);
                            // A path made of the root segment alone, such as "A" or "/A/", counts
                            // as a match for every candidate named A.
                            if (formatedXmlPath.Length == 0 || node.SelectSingleNode(formatedXmlPath) != null)
                            {
                                matchScore++;
                            }
                        }

                        // The strict comparison keeps the first candidate on a tie, in name order
                        // and then document order. Starting topScore at -1 lets a candidate with
                        // zero matches still be chosen over none.
                        if (matchScore > topScore)
                        {
                            topScore = matchScore;
                            topNode = node;
                        }
                    }
                }

                return topNode;
        }

        /// <summary>
        /// Gives the first step of a path: "/A/B/C" gives "A". Empty or all-slash input gives an
        /// empty string, which GetImportSheetNode filters out.
        /// </summary>
        private static string GetFirstXmlPathNode(string xmlPath)
        {
                if (string.IsNullOrEmpty(xmlPath))
                {
                   return string.Empty;
                }

                string[] xmlPaths = xmlPath.Trim('/').Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);

                return xmlPaths.Length == 0 ? string.Empty : xmlPaths[0];
        }

        /// <summary>
        /// Gives the path after its first step, relative to a node of that name: "/A/B/C/" gives
        /// "B/C", and "A" gives an empty string.
        /// </summary>
        private static string RemoveFirstXmlPathNode(string xmlPath)
        {
            if (string.IsNullOrEmpty(xmlPath))
            {
                return string.Empty;
            }

            string formatedXmlPath = xmlPath.Trim('/');
            int startPoint = formatedXmlPath.IndexOf('/');
            return startPoint < 0 
                                  ? string.Empty 
                                  : formatedXmlPath.Substring(startPoint + 1);
        }

        #endregion TEST THAY DOI CODE KET XUAT XML

        #region FIX BUG MCTT36

        /// <summary>
        /// The whole file is loaded before saving, so inputPath and outputPath may be the same.
        /// Value joins all descendant text, so a parent whose children carry text also loses its
        /// nil mark. Only the exact value "true" is looked at.
        /// </summary>
        public static void removeNilAttrIfValueOk(string inputPath, string outputPath)
        {
            XDocument xdoc = XDocument.Load(inputPath);
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";

            foreach (XElement element in xdoc.Descendants())
            {
                XAttribute nilAttr = element.Attribute(xsi + "nil");
                if (nilAttr != null && nilAttr.Value == "true")
                {
                    if (!string.IsNullOrEmpty(element.Value))
                    {
                        nilAttr.Remove();
                    }
                }
            }

            xdoc.Save(outputPath);
        }

        /// <summary>
        /// Returns a copy owned by ownerDoc, where the element and every descendant element sit in
        /// targetNamespace under their local names. A source node that is not an element is
        /// returned unchanged, not imported.
        /// </summary>
        private static XmlNode CleanAndAssignNamespace(XmlDocument ownerDoc, XmlNode sourceNode, string targetNamespace)
        {
            XmlNode result = sourceNode;

            if (sourceNode.NodeType == XmlNodeType.Element)
            {
                XmlElement sourceElement = (XmlElement)sourceNode;
                XmlElement newElement = ownerDoc.CreateElement(sourceElement.LocalName, targetNamespace);

                // Copy attributes
                foreach (XmlAttribute attr in sourceElement.Attributes)
                {
                    // Namespace declarations are skipped so the new element inherits only
                    // targetNamespace; prefixed attributes keep their prefix and namespace.
                    if (!attr.Name.StartsWith("xmlns"))
                    {
                        XmlAttribute newAttr = ownerDoc.CreateAttribute(attr.Prefix, attr.LocalName, attr.NamespaceURI);
                        newAttr.Value = attr.Value;
                        newElement.Attributes.Append(newAttr);
                    }
                }

                // Copy child nodes recursively
                foreach (XmlNode childNode in sourceElement.ChildNodes)
                {
                    // Recursion carries targetNamespace down the whole subtree. Text, CDATA and
                    // other nodes are imported deeply into ownerDoc so that they can be appended.
                    if (childNode.NodeType == XmlNodeType.Element)
                    {
                        XmlNode newChild = CleanAndAssignNamespace(ownerDoc, childNode, targetNamespace);
                        newElement.AppendChild(newChild);
                    }
                    else
                    {
                        // Non-element nodes (text, CDATA, etc.)
                        newElement.AppendChild(ownerDoc.ImportNode(childNode, true));
                    }
                }

                result = newElement;
            }

            return result;
        }
        #endregion


        #region FIX BUG NEW TAG
        public static HashSet<string> nillableElements = new HashSet<string>();
        #endregion

        /// <summary>
        /// The static initializer runs once, so every printing in one run of the program shares
        /// this session code.
        /// </summary>
        private static string strSession = HTKKFile.GetSession(6);
    }
}
