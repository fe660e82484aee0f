/*
 * Converts settings to and from an XML document shaped Export/Settings/Setting, where each Setting
 * carries Id and Value attributes and the root records the current company symbol in Point.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Ellenia.Core.Services.Model;

namespace Ellenia.Core.Gui.Helpers
{
    public class SettingsSerializer
    {
        public XDocument Serialize(IEnumerable<Setting> items)
        {
            var elements = items.Select(x =>
            {
                var res = new XElement("Setting");
                // A null Value leaves the attribute out, and Deserialize then reads it back as
                // null.
                res.SetAttributeValue("Value", x.Value);
                res.SetAttributeValue("Id", x.Id);
                return res;
            });
            var result = new XElement("Export", new XElement("Settings", elements));
            result.SetAttributeValue("Point", PrincipalHelper.Identity.Company.Symbol);
            return new XDocument(result);
        }

        public IEnumerable<Setting> Deserialize(Stream stream)
        {
            XElement xEl;
            using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                xEl = XDocument.Load(reader).Root;
            }
            // The query is lazy, so a missing or non-numeric Id throws only when the result is
            // enumerated, not inside this method.
            return xEl.XPathSelectElements("Settings/Setting").Select(x =>
            {
                var id = int.Parse(x.Attribute(XName.Get("Id")).Value);
                string value = x.Attribute(XName.Get("Value"))?.Value;
                return new Setting(id, value);
            });
        }
    }
}
