/*
 * Static XML helpers for the settings merge. XmlCollection reads the matched elements into a
 * dictionary keyed by element name. CreateXmlElement adds an element under a parent when it is
 * missing and hands off to SetXmlValue when it exists. Each write loads the file and saves it
 * again, so every value costs its own round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace HFPMerger
{
    internal class MergeHelper
    {
        public static String CreateXmlElement(FileInfo file, String parentNode, String element, String value)
        {
            // A missing file returns a message instead of throwing, so a caller that logs the
            // result records it and carries on.
            if (!file.Exists) return file.FullName + " file not found.";
            //create an xml document
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            //load it up from the file name.
            doc.Load(file.FullName);
            // The path starts at the root, so parentNode must be the document element: "settings",
            // "foo" checks /settings/foo.
            if (doc.SelectSingleNode(String.Format("/{0}/{1}", parentNode, element)) == null)
            {
                var filenode = doc.SelectSingleNode(parentNode);
                var fwElement = doc.CreateElement(element);
                // InnerXml parses the value as markup, so tags inside it become child nodes and
                // badly formed markup throws.
                fwElement.InnerXml = value;
                filenode.AppendChild(fwElement);
                doc.Save(file.FullName);
                return String.Format("Successfully created new element: {0}", element);
            }

            // The query passed here already starts with "/", and SetXmlValue adds another, so it
            // runs as "//settings/foo".
            return SetXmlValue(file, String.Format("/{0}/{1}", parentNode, element), value);
        }

     /// <summary>
     /// Sets an xml nodes value based on a query to a file
     /// </summary>
     /// <param name="file"></param>
     /// <param name="query"></param>
     /// <param name="value"></param>
     /// <returns></returns>
        public static string SetXmlValue(FileInfo file, String query, String value)
        {
            
            if (!file.Exists) return "[ERROR]: " + file.FullName + " not found!";

            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(file.FullName);
            XPathNodeIterator nav = doc.CreateNavigator().Select(String.Format("/{0}", query));
            while (nav.MoveNext())
            {
                // Only the first match is written, because the return inside the loop ends the
                // method after one save.
                nav.Current.InnerXml = value;
                doc.Save(file.FullName);
                return String.Format("Successfully set {0}", query);
            }
            return String.Format("[WARN]: Query {0} not found.", query);

        }
     /// <summary>
     /// Reads a collection of element nodes and returns a Sorted Dictionary of it's elements and values
     /// </summary>
     /// <param name="file"></param>
     /// <param name="query"></param>
     /// <returns></returns>
        public static SortedDictionary<String,String> XmlCollection(String file, String query)
        {
            var xmlDictionary = new SortedDictionary<String, String>();

            // A missing file yields an empty dictionary.
            if(File.Exists(file) )
            {
                XPathDocument fwDoc;
                using (var reader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
                {
                    fwDoc = new XPathDocument(reader);
                }
                var nav = fwDoc.CreateNavigator().Select(query);
                while (nav.MoveNext())
                {
                    // When a name repeats, the first value is kept and later ones are ignored.
                    if (!xmlDictionary.ContainsKey(nav.Current.Name)) xmlDictionary.Add(nav.Current.Name, nav.Current.InnerXml);
                }
                return xmlDictionary;
            }
            else
                return xmlDictionary;

        }

 
    }
}
