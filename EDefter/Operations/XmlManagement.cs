/*
 * Reads a signed XML document, copies its signature values and header data into an EDefterModel,
 * and decides whether the file passes checks. EdefterInfo runs these steps in order: load, type
 * detection, signature extraction, metadata, XSD validation against every schema under a
 * Validation folder, then a remote rule check. The outcome and retry count of that rule check
 * persist on the file's QueueLog row. Any failure becomes a false result with the message in
 * edefter.Error. GetCounterSignatureValue and FindSpecific read a digest value from the file's
 * tail by plain text search.
 */
using Edefter.Core.FileOperation;
using Edefter.Core.FileOperation.Model;
using EDefter.Enums;
using EDefter.Model;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using static Edefter.Core.FileOperation.Utils.Constants;

namespace EDefter.Operations
{
    public class XmlManagement
    {
        /// <summary>
        /// Returns true only when every step succeeds; fields already set on edefter before a
        /// failure stay set. queueLogId must match a QueueLog row in db, otherwise queueLog is null
        /// and the method returns false.
        /// </summary>
        public static bool EdefterInfo(string xmlPath, ref EDefterModel edefter, string basePath,FILE_TYPE fileType, long queueLogId, EDefterDbContext db)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null resolver stops Load from fetching external DTDs or entities referenced by
                // the document.
                doc.XmlResolver = null;
                XmlSchemaSet xsd = new XmlSchemaSet();

                RalraTec.pLogger.INFO("\n");
                RalraTec.pLogger.INFO("xmlPath: --> " + xmlPath);

                doc.Load(xmlPath);

                RalraTec.pLogger.INFO("LoadXml done");

                // entriesType is required: a missing element throws, and the method returns false.
                var entriesType = doc.SelectSingleNode("//*[local-name() = 'entriesType']")?.InnerText ?? throw new Exception("entriesType filed not found");

                // Any entriesType value not listed here becomes Other, which MapSchFile
                // then rejects.
                EDEFTER_TYPE type = entriesType == "journal"
                                        ? EDEFTER_TYPE.Yemviye
                                        : (entriesType == "trialbalance"
                                            ? EDEFTER_TYPE.Rapor
                                            : (entriesType == "ledger"
                                                ? EDEFTER_TYPE.Kebir
                                                : EDEFTER_TYPE.Other));

                // The first reference is used when its URI attribute is empty, otherwise the
                // second. A missing ds:Reference, a first reference without a URI attribute, or a
                // single reference with a non-empty URI all throw here and yield false. All
                // whitespace is then removed, so a value wrapped as 'AB\n CD' becomes 'ABCD'.
                var dsReferenceNode = doc.GetElementsByTagName("ds:Reference")[0];
                edefter.CounterSignature = Regex.Replace(string.IsNullOrEmpty(dsReferenceNode.Attributes["URI"].Value)
                                                                                     ? doc.GetElementsByTagName("ds:Reference")[0].InnerText
                                                                                     : doc.GetElementsByTagName("ds:Reference")[1].InnerText, @"\s+", "");

                edefter.EdefterSignature = Regex.Replace(doc.GetElementsByTagName("ds:SignatureValue")[0].InnerText, @"\s+", "");

                //Edefter Owner
                var xmlCreator = doc.SelectSingleNode("//*[local-name() = 'creator']")?.InnerText ?? "";
                var entriesComment = doc.SelectSingleNode("//*[local-name() = 'entriesComment']")?.InnerText ?? "";
                var sourceApplication = doc.SelectSingleNode("//*[local-name() = 'sourceApplication']")?.InnerText ?? "";
                // periodCoveredStart has no empty fallback, but concatenation turns null into an
                // empty string. A file missing both ends therefore gets ' - ' as Donemi.
                var periodCoveredStart = doc.SelectSingleNode("//*[local-name() = 'periodCoveredStart']")?.InnerText;
                var periodCoveredEnd = doc.SelectSingleNode("//*[local-name() = 'periodCoveredEnd']")?.InnerText ?? "";
                var creationDate = doc.SelectSingleNode("//*[local-name() = 'creationDate']")?.InnerText ?? "";

                Dokuman dokuman = new Dokuman
                {
                    Aciklama = entriesComment,
                    EdefterType = type,
                    Donemi = periodCoveredStart + " - " + periodCoveredEnd,
                    KaynakUygulama = sourceApplication,
                    Olusturan = xmlCreator,
                    OlusturmaTarihi = creationDate
                };

                try
                {
                    // If documentInfo or uniqueID is missing, SelectSingleNode returns null and
                    // InnerText throws. The catch turns that into an empty TekilNo instead of
                    // failing the file.
                    dokuman.TekilNo = doc.SelectSingleNode("descendant::*[local-name() = 'documentInfo']").SelectSingleNode(".//*[local-name() = 'uniqueID']").InnerText;
                }
                catch (Exception)
                {
                    dokuman.TekilNo = "";
                }

                var xmlCompanyName = doc.SelectSingleNode("//*[local-name() = 'organizationIdentifier']")?.InnerText ?? "";
                var xmlEmailCompany = doc.SelectSingleNode("//*[local-name() = 'entityEmailAddress']")?.InnerText ?? "";
                var xmlFaxCompany = doc.SelectSingleNode("//*[local-name() = 'entityFaxNumber']")?.InnerText ?? "";
                var xmlPhoneNumberCompany = doc.SelectSingleNode("//*[local-name() = 'phoneNumber']")?.InnerText ?? "";
                // Unlike the XPath lookups, this matches the prefixed name 'xbrli:identifier'. The
                // indexer returns null when no such element exists, so the empty fallback applies.
                var xmlCompanyBarCode = doc.GetElementsByTagName("xbrli:identifier")[0]?.InnerText ?? "";

                Mukellef mukellef = new Mukellef
                {
                    Unvan = xmlCompanyName,
                    EPosta = xmlEmailCompany,
                    Fax = xmlFaxCompany,
                    Telefon = xmlPhoneNumberCompany,
                    VergiNo = xmlCompanyBarCode
                };

                var xmlAccountantName = doc.SelectSingleNode("//*[local-name() = 'accountantName']")?.InnerText ?? "";
                var xmlAccountantEmail = doc.SelectSingleNode("//*[local-name() = 'accountantContactEmailAddress']")?.InnerText ?? "";
                var xmlAccountantFax = doc.SelectSingleNode("//*[local-name() = 'accountantContactFaxNumber']")?.InnerText ?? "";
                var xmlAccountantPhoneNumber = doc.SelectSingleNode("//*[local-name() = 'accountantContactPhoneNumber']")?.InnerText ?? "";
                var xmlAccountantEngagementType = doc.SelectSingleNode("//*[local-name() = 'accountantEngagementTypeDescription']")?.InnerText ?? "";

                Muhasebeci muhasebeci = new Muhasebeci
                {
                    EPosta = xmlAccountantEmail,
                    Fax = xmlAccountantFax,
                    SozlesmeNo = xmlAccountantEngagementType,
                    Telefon = xmlAccountantPhoneNumber,
                    Unvan = xmlAccountantName
                };

                edefter.DokumanBilgileri = dokuman;
                edefter.MuhasebeciBilgileri = muhasebeci;
                edefter.MukellefBilgileri = mukellef;

                // The Validation folder sits beside the entry assembly's folder: an executable in
                // /app/bin gives /app/Validation.
                var projectDir = Directory.GetParent(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)).FullName;
                string rootPath = Path.Combine(projectDir, "Validation");

                // XSD failures throw before the queue log is touched, so they never count toward
                // SchTryCount.
                ValidateXsd(rootPath, doc, xmlPath);

                var queueLog = db.QueueLog.FirstOrDefault(x => x.QueueLogId == queueLogId);
                // The retry limit comes from the first ConfigSettings row, or 3 when there is no
                // row or no value.
                int maxTrySchValidationCount = db.ConfigSettings.FirstOrDefault()?.MaxTrySchValidationCount ?? 3;

                // The remote check runs only until IsSchValidationDone is set. After that, later
                // calls rely on the stored IsSchValid.
                if (queueLog.IsSchValidationDone != (int)IS_VALIDATION_SCH_DONE.TRUE)
                {
                    var schPath = MapSchFile(rootPath, fileType, type);
                    var result = ServiceManagement.CallValidateSch(schPath, xmlPath);

                    if (result.IsValid == false)
                    {
                        RalraTec.pLogger.ERR(result.ExceptionMessage, "EdefterInfo");

                        queueLog.IsSchValid = (int)IS_VALID_SCH.FALSE;

                        // The count is compared before the increment. With a limit of 3, a failure
                        // at count 3 stays open (3 > 3 is false) and stores 4. The next failure,
                        // at 4, closes validation and stores 5. From then on, the else branch
                        // fails the file without calling the service.
                        if (queueLog.SchTryCount > maxTrySchValidationCount)
                        {
                            queueLog.IsSchValidationDone = (int)IS_VALIDATION_SCH_DONE.TRUE;
                        }

                        queueLog.SchTryCount++;
                        // The failed attempt is saved before throwing, so it is recorded even
                        // though the method returns false.
                        db.SaveChanges();
                        throw new Exception(" Sch Kontrolü Hatalıdır");
                    }

                    queueLog.IsSchValid = (int)IS_VALID_SCH.TRUE;
                    queueLog.IsSchValidationDone = (int)IS_VALIDATION_SCH_DONE.TRUE;

                    db.SaveChanges();

                }
                else
                {
                    if (queueLog.IsSchValid == (int)IS_VALID_SCH.FALSE)
                    {
                        throw new Exception(" Sch Kontrolü Hatalıdır");
                    }
                }

                // This is checked last, so an empty counter signature fails the file only after
                // validation has run and been recorded.
                if (string.IsNullOrEmpty(edefter.CounterSignature))
                {
                    throw new Exception("Counter signature alanı bulanamdı!");
                }
            }
            catch (Exception ex)
            {
                RalraTec.pLogger.INFO("Invalid E-defter format!");
                edefter.Error = ex.Message;
                RalraTec.pLogger.EXCEPTION(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds every .xsd under rootPath, including all subfolders, to the document's schema set,
        /// then validates the whole document. The handler collects messages of any severity, so a
        /// warning fails validation just as an error does.
        /// </summary>
        private static void ValidateXsd(string rootPath, XmlDocument xdoc, string xmlPath)
        {
            var xsdFiles = Directory.EnumerateFiles(rootPath, "*.xsd", SearchOption.AllDirectories).ToList();
            string msg = "";

            foreach (var xsdFile in xsdFiles)
            {
                xdoc.Schemas.Add(null, xsdFile);
            }

            xdoc.Validate(delegate (object o, ValidationEventArgs e)
            {
                msg += e.Message + Environment.NewLine;
            });

            if (!string.IsNullOrEmpty(msg))
            {
                throw new Exception($"{xmlPath} xsd kontrolü hatalıdır!");
            }

            RalraTec.pLogger.INFO($"Document {xmlPath} xsd verification success ");
        }

        /// <summary>
        /// FILE_TYPE.ONAYLI_BERAT picks the berat rule file whatever the entry type. Otherwise the
        /// entry type decides, and Other throws.
        /// </summary>
        public static string MapSchFile(string rootPath, FILE_TYPE fileType, EDEFTER_TYPE edefterType)
        {
            if (fileType == FILE_TYPE.ONAYLI_BERAT)
            {
                return Path.Combine(rootPath, EdefterBeratSchFileName);
            }
            else if (edefterType == EDEFTER_TYPE.Kebir)
            {
                return Path.Combine(rootPath, EdefterKebirSchFileName);
            }
            else if (edefterType == EDEFTER_TYPE.Rapor)
            {
                return Path.Combine(rootPath, EdefterRaporSchFileName);
            }
            else if (edefterType == EDEFTER_TYPE.Yemviye)
            {
                return Path.Combine(rootPath, EdefterYemviyeSchFileName);
            }
            else
            {
                throw new Exception("Edefter Type is not defined!");
            }
        }

        /// <summary>
        /// Throws on errors and lets warnings pass, unlike the collecting handler in ValidateXsd.
        /// </summary>
        public static void ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Error)
            {
                throw new Exception(e.Message);
            }
        }

        /// <summary>
        /// Finds a DigestValue by plain text search over the file's tail, without parsing XML. The
        /// file is read twice: once to count lines, once to take the tail.
        /// </summary>
        public string GetCounterSignatureValue(string path)
        {
            string result;
            FileInfo fileInfo = new FileInfo(path);
            long fileLength = fileInfo.Length;
            int lineCount = File.ReadLines(path).Count();
            int skipCount = lineCount - ((fileLength > 100) ? 100 : 0);
            string data = string.Join(Environment.NewLine, File.ReadLines(path).Skip(skipCount));
            string referenceBlock = this.FindSpecific(data, "<ds:Reference ", "</ds:Reference");
            // If the first reference block has no ' Type' text, its own DigestValue is the result.
            // Otherwise the next reference's DigestValue is used.
            int typeIndex = referenceBlock.IndexOf(" Type");
            if (typeIndex == -1)
            {
                result = this.FindSpecific(referenceBlock, "<ds:DigestValue>", "</ds:DigestValue");
            }
            else
            {
                // This searches all of data, not just the block, then moves past the end of the
                // reference containing that first ' Type'.
                typeIndex = data.IndexOf(" Type");
                string remainder = data.Substring(typeIndex);
                int referenceEnd = remainder.IndexOf("</ds:Reference") + "</ds:Reference".Length;
                remainder = remainder.Substring(referenceEnd);
                referenceBlock = this.FindSpecific(remainder, "<ds:Reference ", "</ds:Reference");
                result = this.FindSpecific(referenceBlock, "<ds:DigestValue>", "</ds:DigestValue");
            }
            return result;
        }

        /// <summary>
        /// Returns the text between the end of the first 'first' and the first 'last'. For
        /// '&lt;a&gt;xyz&lt;/a' with '&lt;a&gt;' and '&lt;/a', start 0 and end 6 give Substring(3,
        /// 3) = 'xyz'. Both markers must occur, with last after first, or Substring throws.
        /// </summary>
        private string FindSpecific(string data, string first, string last)
        {
            int startIndex = data.IndexOf(first);
            int endIndex = data.IndexOf(last);
            int firstLength = first.Length;
            return data.Substring(startIndex + firstLength, endIndex - startIndex - firstLength);
        }
    }
}
