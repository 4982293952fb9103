/*
 * Loads the first 5,000 lines of one fixed local XML file into an XmlDocument, joined with the
 * platform newline. Parsing throws when those lines end inside an element, and the catch only
 * rethrows.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace EDefter.Test
{
    public static class GeneralTest
    {
        public static void ReadXml()
        {
            try
            {
                var filePath = @"C:\\Users\\Administrator\\source\\repos\\ServiceApps\\NEW_GIT\\Edefter_Xmls\\1234567890-201807-K-000000.xml";
                var lines = File.ReadLines(filePath)
                                  .Take(5 * 1000);
                var xDoc = new XmlDocument();
                var xmlString = string.Join(Environment.NewLine, lines);
                xDoc.LoadXml(xmlString);
            }
            catch (Exception)
            {
                throw;
            }

        }
    }
}
