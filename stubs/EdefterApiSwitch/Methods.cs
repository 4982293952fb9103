// Part of the central e-Defter server stand-in (see Program.cs).
using Newtonsoft.Json.Linq;
using SharpCompress.Compressors.LZMA;
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace EdefterApiSwitch
{
    /// <summary>
    /// The central server's methods, as the clients call them.
    /// </summary>
    public static class Methods
    {
        public const int SENT_BEFORE = 1, SEND_AFTER = 2, SEND_NOW = 3, FILE_DUPLICATE_IN_MERKEZ = 10;

        private static readonly string[] Apps = { "Edefter", "EdefterUpdater", "EdefterApp" };

        public static object Call(string method, JObject body)
        {
            switch (method)
            {
                case "RegisterDevice":
                    var device = (JObject)body["Device"];
                    Store.Devices[(string)device["DeviceId"]] = device;
                    return Ok();
                case "CheckIfUserExist":
                    var known = Store.Settings.Users.Any(x => x.UserName == (string)body["UserName"] && x.UserPassword == (string)body["UserPassword"]);
                    return known && Store.Devices.ContainsKey((string)body["DeviceId"] ?? "") ? Ok() : Error("Invalid user or device");
                case "UpdateUserPass":
                    var user = Store.Settings.Users.FirstOrDefault(x => x.UserName == (string)body["UserName"] && x.UserPassword == (string)body["UserPassword"]);
                    if (user == null) return Error("Invalid user");
                    user.UserPassword = (string)body["NewUserPassword"];
                    return Ok();
                case "GetSession": return GetSession(body);
                case "SendKey": return SendKey(body);
                case "SendFile": return SendFile(body);
                case "CheckEdefterEligibity": return CheckEdefterEligibity(body);
                case "CheckCounterSignature":
                    return Store.Received.Any(x => x.CounterSignature == (string)body["CounterSignature"])
                        ? new { ErrorCode = FILE_DUPLICATE_IN_MERKEZ, ErrorDescription = "Counter signature already received" } : Ok();
                case "GetHostEdefterList": return GetHostEdefterList(body);
                case "SendInvalidFile":
                    Store.InvalidFiles.Enqueue(body);
                    return Ok();
                case "GetAppInfo": return GetAppInfo();
                case "AddUpdateNotification":
                    Store.UpdateNotifications.Enqueue(body);
                    return Ok();
                default: return null;
            }
        }

        private static object Ok() => new { ErrorCode = 0, ErrorDescription = "SUCCESS" };

        private static object Error(string description) => new { ErrorCode = 1, ErrorDescription = description };

        /// <summary>
        /// Opens a session. Its certificate is the master key's private operation over a 16-byte
        /// header followed by the modulus of the day's key.
        /// </summary>
        private static object GetSession(JObject body)
        {
            var session = new Session { SessionId = Guid.NewGuid().ToString(), Request = body, DayKey = Store.DayKey() };
            if (Store.Received.Any(x => x.DocumentId == (string)body["FileUniqueId"]))
                return new { ErrorCode = 0, session.SessionId, IsSentBefore = true };

            Store.Sessions[session.SessionId] = session;
            var header = "00" + Convert.ToHexString(Encoding.ASCII.GetBytes(DateTime.Now.ToString("yyyyMMddHHmmss"))) + "00";
            var certificate = Store.Settings.MasterKey.Apply(header + session.DayKey.Modulus, true);
            return new { ErrorCode = 0, session.SessionId, SessionCert = certificate, IsSentBefore = false };
        }

        /// <summary>
        /// Opens the date, AES key, session id and counter signature with the day's private key
        /// and keeps the AES key for the session.
        /// </summary>
        private static object SendKey(JObject body)
        {
            if (!Store.Sessions.TryGetValue((string)body["SessionId"] ?? "", out var session))
                return Error("Unknown session");

            var plain = session.DayKey.Apply((string)body["EncryptedText"], true);
            var bytes = Convert.FromHexString(plain.Substring(plain.Length - 480)).Reverse().SkipWhile(b => b == 0xFF).Reverse().ToArray();
            var text = Encoding.Latin1.GetString(bytes);
            if (text.Length < 78 + session.SessionId.Length || text.Substring(78, session.SessionId.Length) != session.SessionId)
                return Error("Key text does not belong to the session");

            session.AesKey = text.Substring(14, 64);
            session.CounterSignature = text.Substring(78 + session.SessionId.Length);
            return Ok();
        }

        /// <summary>
        /// Opens the final package: each inner package holds an .enc and its header. Every hash is
        /// checked, then the ledger is decrypted and decompressed and kept.
        /// </summary>
        private static object SendFile(JObject body)
        {
            using var final = new ZipArchive(new MemoryStream(Convert.FromBase64String((string)body["Data"])));
            var ledgers = final.Entries.Select(entry => OpenPackage(entry)).ToList();
            if (ledgers.Count != 2)
                throw new Exception("The final package must hold two packages");
            foreach (var ledger in ledgers)
                Store.Received.Enqueue(ledger);
            return Ok();
        }

        private static ReceivedLedger OpenPackage(ZipArchiveEntry packageEntry)
        {
            using var package = new ZipArchive(new MemoryStream(Read(packageEntry)));
            var encEntry = package.Entries.Single(x => x.Name.EndsWith(".enc"));
            var headerEntry = package.Entries.Single(x => x.Name.StartsWith("HEADER_"));
            var encrypted = Read(encEntry);
            var header = XDocument.Load(new MemoryStream(Read(headerEntry))).Root;
            string Field(string name) => header.Element(name)?.Value ?? "";

            if (!Store.Sessions.TryGetValue(Field("SessionId"), out var session) || session.AesKey == null)
                throw new Exception("Unknown session");
            if (!Store.Devices.ContainsKey((string)session.Request["DeviceId"] ?? ""))
                throw new Exception("Unknown device");
            var key = Convert.FromHexString(session.AesKey);
            var hashClear = Convert.ToHexString(SHA256.HashData(encrypted));
            if (!hashClear.Equals(Field("HashClear"), StringComparison.OrdinalIgnoreCase))
                throw new Exception("HashClear does not match the file");
            var hashEncrypted = Convert.ToHexString(Aes(key, PaddingMode.PKCS7).CreateEncryptor().TransformFinalBlock(Convert.FromHexString(hashClear), 0, 32));
            if (!hashEncrypted.Equals(Field("HashEncrypted"), StringComparison.OrdinalIgnoreCase))
                throw new Exception("HashEncrypted does not match");
            var headerText = Field("TaxPayerTitle") + Field("TaxPayerTaxNo") + Field("CreationDate") + Field("AccountantTitle") + Field("DocumentId") + Field("SessionId");
            if (!Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(headerText))).Equals(Field("HeaderHash"), StringComparison.OrdinalIgnoreCase))
                throw new Exception("HeaderHash does not match");

            var compressed = Aes(key, PaddingMode.None).CreateDecryptor().TransformFinalBlock(encrypted, 0, encrypted.Length);
            var length = BitConverter.ToInt64(compressed, 5);
            using var lzma = new LzmaStream(compressed.Take(5).ToArray(), new MemoryStream(compressed, 13, compressed.Length - 13), -1, length);
            var xml = new MemoryStream();
            lzma.CopyTo(xml);

            return new ReceivedLedger
            {
                FileName = headerEntry.Name.Substring("HEADER_".Length),
                DocumentId = Field("DocumentId"),
                TaxPayerTaxNo = Field("TaxPayerTaxNo"),
                TaxPayerTitle = Field("TaxPayerTitle"),
                AccountantTitle = Field("AccountantTitle"),
                Donem = Field("Donem"),
                MacAddress = (string)session.Request["MacAddress"],
                CounterSignature = session.CounterSignature,
                Xml = Encoding.UTF8.GetString(xml.ToArray()),
                InsertionDate = DateTime.Now
            };
        }

        private static byte[] Read(ZipArchiveEntry entry)
        {
            using var stream = entry.Open();
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }

        private static System.Security.Cryptography.Aes Aes(byte[] key, PaddingMode padding)
        {
            var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = key;
            aes.IV = new byte[16];
            aes.Mode = CipherMode.CBC;
            aes.Padding = padding;
            return aes;
        }

        /// <summary>
        /// A received document is SENT_BEFORE; a delayed taxpayer's document waits its days from
        /// the first time it is asked about; anything else may be sent now.
        /// </summary>
        private static object CheckEdefterEligibity(JObject body)
        {
            var documentId = (string)body["FileUniqueId"] ?? "";
            if (Store.Received.Any(x => x.DocumentId == documentId))
                return new { ResultCode = SENT_BEFORE, DelayedDays = 0 };
            if (Store.Settings.DelayedTaxpayers.TryGetValue((string)body["Vkn"] ?? "", out var days)
                && DateTime.Today < Store.DelayedUntil.GetOrAdd(documentId, DateTime.Today.AddDays(days)))
                return new { ResultCode = SEND_AFTER, DelayedDays = days };
            return new { ResultCode = SEND_NOW, DelayedDays = 0 };
        }

        private static object GetHostEdefterList(JObject body)
        {
            var since = body["LastEdefterRequestDate"]?.ToObject<DateTime?>() ?? DateTime.MinValue;
            var list = Store.Received.Where(x => x.MacAddress == (string)body["MacAddress"] && x.InsertionDate >= since)
                .Select(x => new
                {
                    FilePath = x.FileName,
                    x.FileName,
                    x.TaxPayerTitle,
                    x.DocumentId,
                    x.TaxPayerTaxNo,
                    InsertionDate = x.InsertionDate.ToString("s"),
                    x.AccountantTitle,
                    x.Donem,
                    Status = "Gönderildi"
                }).ToList();
            return new { ErrorCode = 0, ErrorDescription = "SUCCESS", HostReadyEdefterList = list };
        }

        /// <summary>
        /// The newest package of each program in the package folder, named Program-Version.zip.
        /// </summary>
        private static object GetAppInfo()
        {
            var answer = new JObject { ["ErrorCode"] = 0, ["UpdateStartHour"] = Store.Settings.UpdateStartHour, ["UpdateEndHour"] = Store.Settings.UpdateEndHour };
            foreach (var app in Apps)
            {
                var newest = Directory.EnumerateFiles(Store.PackageFolder, "*.zip")
                    .Select(path => new { path, name = Path.GetFileNameWithoutExtension(path) })
                    .Where(x => x.name.StartsWith(app + "-", StringComparison.OrdinalIgnoreCase) && decimal.TryParse(x.name.Substring(app.Length + 1), NumberStyles.Number, CultureInfo.InvariantCulture, out _))
                    .Select(x => new { x.path, version = decimal.Parse(x.name.Substring(app.Length + 1), CultureInfo.InvariantCulture) })
                    .OrderByDescending(x => x.version).FirstOrDefault();
                answer[app + "Version"] = newest?.version ?? 0m;
                answer[app + "Url"] = newest == null ? "" : Store.Settings.Url + "/packages/" + Path.GetFileName(newest.path);
                answer[app + "Hash"] = newest == null ? "" : Convert.ToHexString(SHA256.HashData(File.ReadAllBytes(newest.path)));
            }
            return answer;
        }
    }
}
