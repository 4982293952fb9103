// Part of the central e-Defter server stand-in (see Program.cs).
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace EdefterApiSwitch
{
    /// <summary>
    /// The Schematron rule checker: every sch:assert of every sch:rule in the .sch is evaluated, as
    /// XPath 1.0 with the .sch's sch:ns prefixes, on each node its rule's context selects.
    /// </summary>
    public static class RuleChecker
    {
        private const string Sch = "http://purl.oclc.org/dsdl/schematron";

        public static object ValidateXmlWithSch(JObject body)
        {
            var sch = new XmlDocument();
            sch.Load((string)body["SchFilePath"]);
            var xml = new XPathDocument((string)body["XmlFilePath"]).CreateNavigator();

            var schNamespaces = new XmlNamespaceManager(sch.NameTable);
            schNamespaces.AddNamespace("sch", Sch);
            var namespaces = new XmlNamespaceManager(xml.NameTable);
            foreach (XmlElement ns in sch.SelectNodes("//sch:ns", schNamespaces))
                namespaces.AddNamespace(ns.GetAttribute("prefix"), ns.GetAttribute("uri"));

            var errors = new List<string>();
            foreach (XmlElement rule in sch.SelectNodes("//sch:rule", schNamespaces))
            {
                var context = rule.GetAttribute("context");
                var nodes = xml.Select(context.StartsWith("/") ? context : "//" + context, namespaces);
                foreach (XPathNavigator node in nodes)
                {
                    foreach (XmlElement assert in rule.SelectNodes("sch:assert", schNamespaces))
                    {
                        if (!(bool)node.Evaluate("boolean(" + assert.GetAttribute("test") + ")", namespaces))
                            errors.Add(assert.InnerText.Trim());
                    }
                }
            }

            return new
            {
                IsValid = errors.Count == 0,
                ExceptionMessage = string.Join("; ", errors),
                ErrorDescriptionList = errors
            };
        }
    }
}
