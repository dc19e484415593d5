using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Xml.XPath;

namespace HFPMerger
{
   internal class BordersMerge
   {
        public List<BorderItem> OldBorderList = new List<BorderItem>();
        public List<BorderItem> NewBorderList = new List<BorderItem>();
        public String newBorderSize = "";
        public String oldBorderSize = "";

        public class BorderItem
        {
            String itemEnabled;
            String itemName;
            Horizontal itemHorizontal;
            Vertical itemVertical;

            public String enabled
            {
                get { return itemEnabled; }
                set { itemEnabled = value; }
            }

            public String name
            {
                get { return itemName; }
                set { itemName = value; }
            }

            public Horizontal Horiz
            {
                get { return itemHorizontal; }
                set { itemHorizontal = value; }
            }

            public Vertical Vert
            {
                get { return itemVertical; }
                set { itemVertical = value; }
            }

            public class Horizontal
            {
                String itemPath;
                String itemWidth;
                String itemHeight;
                List<String> itemAlpha;

                public String path
                {
                    get { return itemPath; }
                    set { itemPath = value; }
                }

                public String width
                {
                    get { return itemWidth; }
                    set { itemWidth = value; }
                }

                public String height
                {
                    get { return itemHeight; }
                    set { itemHeight = value; }
                }

                public List<String> alpha
                {
                    get { return itemAlpha; }
                    set { itemAlpha = value; }
                }

            }

            public class Vertical
            {
                String itemPath;
                String itemWidth;
                String itemHeight;
                List<String> itemAlpha;

                public String path
                {
                    get { return itemPath; }
                    set { itemPath = value; }
                }

                public String width
                {
                    get { return itemWidth; }
                    set { itemWidth = value; }
                }

                public String height
                {
                    get { return itemHeight; }
                    set { itemHeight = value; }
                }

                public List<String> alpha
                {
                    get { return itemAlpha; }
                    set { itemAlpha = value; }
                }
            }

        }

        public BorderItem AddBorderItem(String enabled, String name, BorderItem.Horizontal Horizontal, BorderItem.Vertical Vertical)
        {
            return new BorderItem {enabled = enabled, name = name, Horiz = Horizontal, Vert = Vertical};
        }

        public BorderItem.Horizontal AddHori(String path, String width, String height, List<String> alpha)
        {
            return new BorderItem.Horizontal {path = path, width = width, height = height, alpha = alpha};
        }

        public BorderItem.Vertical AddVert(String path, String width, String height, List<String> alpha)
        {
            return new BorderItem.Vertical {path = path, width = width, height = height, alpha = alpha};
        }

     /// <summary>
     /// Takes in a new borders.xml file from Hot Folder Staging and an old borders.xml from the current hot folder
     /// Combines the files and creates any new mat or border entries and appends them to the end of the old borders.xml file
     /// </summary>
     /// <param name="newFile"></param>
     /// <param name="oldFile"></param>
      public void MergeBorderFile(FileInfo newFile, FileInfo oldFile)
      {            
            // The size value read from the XML never reaches this field, because
            // GetBorderInfoFromXml assigns only its own string parameter, so oldBorderSize and
            // newBorderSize stay empty.
            OldBorderList = GetBorderInfoFromXml(oldFile.FullName, oldBorderSize);
            Program.Log("[MERGE]: Borders information retrieved from " + oldFile.FullName);
            Console.WriteLine("Borders information retrieved from " + oldFile.FullName);

            NewBorderList = GetBorderInfoFromXml(newFile.FullName, newBorderSize);
            Program.Log("[MERGE]: Borders information retrieved from " + newFile.FullName);
            Console.WriteLine("Borders information retrieved from " + newFile.FullName);

            // Borders are matched by name only, and entries whose name already exists are left
            // untouched. A name repeated in the installed file is matched once.
            var matchDictionary = new Dictionary<String, BorderItem>();

            foreach (BorderItem b in OldBorderList)
            {
                matchDictionary[b.name] = b;
                Console.WriteLine(b.name + " found in " + oldFile.FullName);
            }

            // Each missing border reloads and resaves the installed file, so several new borders
            // are appended one at a time in the order they appear in the staging file.
            foreach (BorderItem b in NewBorderList)
            {
                if (!matchDictionary.ContainsKey(b.name))
                {
                    AddNewBorder(b, oldFile);
                    Program.Log("[MERGE]: " + b.name + " not found in " + oldFile.FullName + ", adding to " + oldFile.FullName);
                    Console.WriteLine(b.name + " not found in " + oldFile.FullName + ", adding to " + oldFile.FullName);
                }
            }
        }
     /// <summary>
     /// Reads an xml file and returns a list of border items
     /// </summary>
     /// <param name="borderFile"></param>
     /// <param name="borderSize"></param>
     /// <returns></returns>
      public List<BorderItem> GetBorderInfoFromXml(string borderFile, String borderSize)
      {      
            XPathDocument borderDoc;
            using (var reader = XmlReader.Create(borderFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
            {
                borderDoc = new XPathDocument(reader);
            }
            // This selects the border elements, so the loop runs once per border, and enabled,
            // name, horizontal and vertical are looked for beneath it.
            var bordernav = borderDoc.CreateNavigator().Select("/borders/border");
            var borderList = new List<BorderItem>();

            // Before the first MoveNext, Current is still the document root, so GetAttribute
            // returns the root's attribute, and it lands in a local parameter only.
            borderSize = bordernav.Current.GetAttribute("size", "");

            while (bordernav.MoveNext())
            {
                BorderItem border;
                var alpha = new List<String>();                    

                // MoveToChild returns false when there is no child of that name. The cursor then
                // stays put, so the value is read and the cursor moved back up only when it moved;
                // a missing enabled or name is read as empty.
                var enabled = "";
                if (bordernav.Current.MoveToChild("enabled", ""))
                {
                    enabled = bordernav.Current.Value;
                    bordernav.Current.MoveToParent();
                }

                var name = "";
                if (bordernav.Current.MoveToChild("name", ""))
                {
                    name = bordernav.Current.Value;
                    bordernav.Current.MoveToParent();
                }

                bordernav.Current.MoveToChild("horizontal", "");

                // Horizontal children are read by position, not by name. The order has to be path,
                // width, height, alpha. A different order, or a missing child, shifts every value.
                bordernav.Current.MoveToFirstChild();
                var Hpath = bordernav.Current.Value;
                bordernav.Current.MoveToNext();
                var Hwidth = bordernav.Current.Value; 
                bordernav.Current.MoveToNext();
                var Hheight = bordernav.Current.Value;
                bordernav.Current.MoveToNext();

                // The alpha list always holds five entries in the order x, y, width, height,
                // rotation. A missing attribute gives an empty string. AddNewBorder indexes 0 to 4
                // on this order.
                alpha.Add(bordernav.Current.GetAttribute("x", ""));
                alpha.Add(bordernav.Current.GetAttribute("y", ""));
                alpha.Add(bordernav.Current.GetAttribute("width", ""));
                alpha.Add(bordernav.Current.GetAttribute("height", ""));
                alpha.Add(bordernav.Current.GetAttribute("rotation", ""));

                BorderItem.Horizontal Horiz = AddHori(Hpath, Hwidth, Hheight, alpha);
                // Two steps up, from alpha to horizontal and then to the border, so that
                // vertical can be looked up next.
                bordernav.Current.MoveToParent();
                bordernav.Current.MoveToParent();

                bordernav.Current.MoveToChild("vertical", "");

                bordernav.Current.MoveToFirstChild();
                var Vpath = bordernav.Current.Value;
                bordernav.Current.MoveToNext();
                var Vwidth = bordernav.Current.Value;
                bordernav.Current.MoveToNext();
                var Vheight = bordernav.Current.Value;
                bordernav.Current.MoveToNext();

                // A new list is made so the vertical alpha does not share the horizontal one.
                alpha = new List<String>();
                alpha.Add(bordernav.Current.GetAttribute("x", ""));
                alpha.Add(bordernav.Current.GetAttribute("y", ""));
                alpha.Add(bordernav.Current.GetAttribute("width", ""));
                alpha.Add(bordernav.Current.GetAttribute("height", ""));
                alpha.Add(bordernav.Current.GetAttribute("rotation", ""));

                BorderItem.Vertical Vert = AddVert(Vpath, Vwidth, Vheight, alpha);
               
                border = AddBorderItem(enabled, name, Horiz, Vert); //create the new border item
                borderList.Add(border); //add it to the borderList

                // Two steps up from vertical's alpha, so the cursor ends on the selected border
                // and the next MoveNext moves the iterator on.
                bordernav.Current.MoveToParent();
                bordernav.Current.MoveToParent();
            }
            return borderList;
      }

      /// <summary>
      /// Takes in a Borderitem and an xml file path, modifies the xml file by appending a new border structure to the end of the file
      /// </summary>
      /// <param name="newBorder"></param>
      /// <param name="borderXml"></param>
      private void AddNewBorder(BorderItem newBorder, FileInfo borderXml)
      {
            // When the installed file is missing, nothing is written, yet the caller still logs
            // the border as added.
            if (!File.Exists(borderXml.FullName))
            {
                return;
            }
            //create an xml document and load it in for appending new files to
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(borderXml.FullName);

            //find the node called borders. Our new border item is going to be inserted into this node
            XmlNode bordersNode = doc.SelectSingleNode("borders");

            //begin the process of creating our new border structure
            var elementBorder = doc.CreateElement("border");

            //square brackets about the name require a cdata wrapper, so need elements for cdata
            var enabledElem = doc.CreateElement("enabled");
            var nameElem = doc.CreateElement("name");

            //create our horizontal border and it's child elements 
            var horizontalElem = doc.CreateElement("horizontal");
            var pathHElem = doc.CreateElement("path");
            var widthHElem = doc.CreateElement("width");
            var heightHElem = doc.CreateElement("height");
            var alphaHElem = doc.CreateElement("alpha");


            //create our vertical border and it's child elements
            var verticalElem = doc.CreateElement("vertical");
            var pathVElem = doc.CreateElement("path");
            var widthVElem = doc.CreateElement("width");
            var heightVElem = doc.CreateElement("height");
            var alphaVElem = doc.CreateElement("alpha");

            
            //set the values of the new border
            if (!String.IsNullOrEmpty(newBorder.enabled)) enabledElem.InnerText = newBorder.enabled;
            // CDATA keeps characters such as square brackets in the name as literal text. An empty
            // name leaves the element empty instead of writing an empty CDATA section.
            if (!String.IsNullOrEmpty(newBorder.name)) nameElem.AppendChild(doc.CreateCDataSection(newBorder.name));


            if (!String.IsNullOrEmpty(newBorder.Horiz.path)) pathHElem.InnerText = newBorder.Horiz.path;
            if (!String.IsNullOrEmpty(newBorder.Horiz.width)) widthHElem.InnerText = newBorder.Horiz.width;
            if (!String.IsNullOrEmpty(newBorder.Horiz.height)) heightHElem.InnerText = newBorder.Horiz.height;

            // Empty values are left out, so an alpha that had no attributes in the source comes
            // out as a bare alpha element.
            if (!String.IsNullOrEmpty(newBorder.Horiz.alpha[0])) alphaHElem.SetAttribute("x", newBorder.Horiz.alpha[0]);
            if (!String.IsNullOrEmpty(newBorder.Horiz.alpha[1])) alphaHElem.SetAttribute("y", newBorder.Horiz.alpha[1]);
            if (!String.IsNullOrEmpty(newBorder.Horiz.alpha[2])) alphaHElem.SetAttribute("width", newBorder.Horiz.alpha[2]);
            if (!String.IsNullOrEmpty(newBorder.Horiz.alpha[3])) alphaHElem.SetAttribute("height", newBorder.Horiz.alpha[3]);
            if (!String.IsNullOrEmpty(newBorder.Horiz.alpha[4])) alphaHElem.SetAttribute("rotation", newBorder.Horiz.alpha[4]);

            // The append order path, width, height, alpha matches the positional reading in
            // GetBorderInfoFromXml, so the appended entry can be read back the same way.
            horizontalElem.AppendChild(pathHElem);
            horizontalElem.AppendChild(widthHElem);
            horizontalElem.AppendChild(heightHElem);
            horizontalElem.AppendChild(alphaHElem);


            if (!String.IsNullOrEmpty(newBorder.Vert.path)) pathVElem.InnerText = newBorder.Vert.path;
            if (!String.IsNullOrEmpty(newBorder.Vert.width)) widthVElem.InnerText = newBorder.Vert.width;
            if (!String.IsNullOrEmpty(newBorder.Vert.height)) heightVElem.InnerText = newBorder.Vert.height;

            if (!String.IsNullOrEmpty(newBorder.Vert.alpha[0])) alphaVElem.SetAttribute("x", newBorder.Vert.alpha[0]);
            if (!String.IsNullOrEmpty(newBorder.Vert.alpha[1])) alphaVElem.SetAttribute("y", newBorder.Vert.alpha[1]);
            if (!String.IsNullOrEmpty(newBorder.Vert.alpha[2])) alphaVElem.SetAttribute("width", newBorder.Vert.alpha[2]);
            if (!String.IsNullOrEmpty(newBorder.Vert.alpha[3])) alphaVElem.SetAttribute("height", newBorder.Vert.alpha[3]);
            if (!String.IsNullOrEmpty(newBorder.Vert.alpha[4])) alphaVElem.SetAttribute("rotation", newBorder.Vert.alpha[4]);
            
            verticalElem.AppendChild(pathVElem);
            verticalElem.AppendChild(widthVElem);
            verticalElem.AppendChild(heightVElem);
            verticalElem.AppendChild(alphaVElem);


            //append the new data to the new border item node
            elementBorder.AppendChild(enabledElem);
            elementBorder.AppendChild(nameElem);
            elementBorder.AppendChild(horizontalElem);
            elementBorder.AppendChild(verticalElem);

            //retrieve a node list containing the border elements
            XmlNodeList nodeList = doc.SelectNodes("borders/border");

            //insert our new border element after the last node in the nodeList
            bordersNode.InsertAfter(elementBorder, nodeList[nodeList.Count - 1]);

            //save the document
            doc.Save(borderXml.FullName);
          

      }

   }
}
