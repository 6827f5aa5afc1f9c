/*
 * Parses property-list XML text into a tree of PList nodes. Load removes any DOCTYPE declaration,
 * finds the dict under the root plist element, and passes its children to Parse. Parse reads the
 * children as key and value pairs. ParseValue builds one node per value by element name, and calls
 * back into Parse for nested dicts and into ParseArray for arrays, so the tree can be nested to
 * any depth.
 */
using System;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

using GameSparkVO = GameDTO.GameSparkEvent.ProdCheatCheck;

namespace Data
{
    /// <summary>
    /// A node is a dictionary of named child nodes and also a holder of one value; a dict element
    /// fills the dictionary side, and each other element kind fills one of the fields below.
    /// </summary>
    public class PList: Dictionary<string, PList>
    {
        /// <summary>
        /// Only the field that matches the parsed element is set; the rest keep their defaults
        /// (null, 0, 0f, false), so a reader must already know which kind of value a key holds.
        /// </summary>
        public string Str;
        public int Int;
        public float Float;
        public bool Bool;
        public List<PList> List;
        
        public PList()
        {
        }
        
        /// <summary>
        /// The argument goes straight to Load, which parses it as XML text rather than opening it
        /// as a file.
        /// </summary>
        public PList(string strPath)
        {
            this.Load(strPath);
        }
        
        private static Dictionary<string, int> pm;
        
        private PList ParseValue(XElement val)
        {
            var ret = new PList();
            // The element name picks the value kind; true and false are empty elements whose name
            // is the value itself.
            switch (val.Name.ToString())
            {
                case "string" :
                    ret.Str = val.Value;
                    break;
                case "integer" :
                    // Int32.Parse throws on text that is not a whole number or does not fit in an
                    // int.
                    ret.Int = Int32.Parse(val.Value);
                    break;
                case "real" :
                    // The invariant culture makes "1.5" parse as one and a half even where the
                    // current culture writes decimals with a comma.
                    ret.Float = Single.Parse(val.Value, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "true":
                    ret.Bool = true;
                    break;
                case "false":
                    ret.Bool = false;
                    break;
                case "dict" :
                    // A nested dict fills the new node's own dictionary, the same way Load fills
                    // the root node.
                    this.Parse(ret, val.Elements());
                    break;
                case "array" :
                    List<PList> arr = this.ParseArray(val.Elements());
					ret.List = arr;
                    break;
                default:
                    // Any element name not listed above, including a date, aborts the whole load.
                    throw new ArgumentException("Unsupported");
            }
            return ret;
        }
        
        public void Load(string strDocText)
        {
            // Clearing first makes a reload replace earlier entries instead of merging with them;
            // null or empty text leaves the node empty.
            this.Clear();
            if(String.IsNullOrEmpty(strDocText)) 
                return;
            // The cut length works out to endIdx - cutStart + 6, which covers the whole
            // declaration: with cutStart 40 and endIdx 100, 66 characters are removed from index
            // 40, ending just after .dtd">. With no DOCTYPE, cutStart is -1 and nothing is
            // removed.
            int cutStart = strDocText.IndexOf("<!DOCTYPE"),
                endIdx = strDocText.IndexOf(".dtd\">");
            int cutCount = strDocText.Length;
            cutCount -= (strDocText.Length - endIdx);
            cutCount -= cutStart;
            cutCount += ".dtd\">".Length;
            if(cutStart >= 0) strDocText = strDocText.Remove(cutStart, cutCount);
            XDocument doc = XDocument.Parse(strDocText);
            XElement plist = doc.Element("plist");
            // The keys of this root dict become this node's own entries.
            XElement rootDict = plist.Element("dict");
			var enums = rootDict.Elements();
			this.Parse(this, enums);
        }
        
        private void Parse(PList dict, IEnumerable<XElement> elements)
        {
            // Children must alternate key, value, key, value; a repeated key keeps the later value
            // because the indexer overwrites.
            for (int i = 0; i < elements.Count(); i += 2)
			{
                XElement key = elements.ElementAt(i);
                XElement val = elements.ElementAt(i + 1);
                dict[key.Value] = ParseValue(val);
			}
        }
        
        private List<PList> ParseArray(IEnumerable<XElement> elements)
        {
            List<PList> ret = new List<PList>();
            foreach (var elm in elements)
            {
                PList val = ParseValue(elm);
                ret.Add(val);
            }
            return ret;
        }
    }
}
