// Part of the central e-Defter server stand-in (see Program.cs).
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;

namespace EdefterApiSwitch
{
    public class Settings
    {
        public string Url { get; set; }
        public List<User> Users { get; set; } = new List<User>();
        public Dictionary<string, int> DelayedTaxpayers { get; set; } = new Dictionary<string, int>();
        public int UpdateStartHour { get; set; }
        public int UpdateEndHour { get; set; }
        public string PackageFolder { get; set; }
        public RsaKey MasterKey { get; set; }
    }

    public class User
    {
        public string UserName { get; set; }
        public string UserPassword { get; set; }
    }

    /// <summary>
    /// An RSA key as hex strings; Apply does the raw modular exponentiation.
    /// </summary>
    public class RsaKey
    {
        public string Modulus { get; set; }
        public string PublicExponent { get; set; }
        public string PrivateExponent { get; set; }

        public int ModulusBytes => (Modulus.TrimStart('0').Length + 1) / 2;

        public static RsaKey Generate(int bits)
        {
            using var rsa = RSA.Create(bits);
            var p = rsa.ExportParameters(true);
            return new RsaKey { Modulus = Convert.ToHexString(p.Modulus), PublicExponent = Convert.ToHexString(p.Exponent), PrivateExponent = Convert.ToHexString(p.D) };
        }

        public string Apply(string hexInput, bool usePrivate)
        {
            var result = BigInteger.ModPow(Number(hexInput), Number(usePrivate ? PrivateExponent : PublicExponent), Number(Modulus));
            var hex = result.IsZero ? "" : result.ToString("X").TrimStart('0');
            return hex.PadLeft(ModulusBytes * 2, '0');
        }

        private static BigInteger Number(string hex) => BigInteger.Parse("0" + hex, NumberStyles.HexNumber);
    }

    public class Session
    {
        public string SessionId { get; set; }
        public JObject Request { get; set; }
        public RsaKey DayKey { get; set; }
        public string AesKey { get; set; }
        public string CounterSignature { get; set; }
    }

    public class ReceivedLedger
    {
        public string FileName { get; set; }
        public string DocumentId { get; set; }
        public string TaxPayerTaxNo { get; set; }
        public string TaxPayerTitle { get; set; }
        public string AccountantTitle { get; set; }
        public string Donem { get; set; }
        public string MacAddress { get; set; }
        public string CounterSignature { get; set; }
        public string Xml { get; set; }
        public DateTime InsertionDate { get; set; }
    }

    /// <summary>
    /// Everything the stand-in has learnt, in memory.
    /// </summary>
    public static class Store
    {
        public static Settings Settings = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "standin-settings.json")));
        public static string PackageFolder = Path.Combine(AppContext.BaseDirectory, Settings.PackageFolder);

        public static ConcurrentDictionary<string, JObject> Devices = new ConcurrentDictionary<string, JObject>();
        public static ConcurrentDictionary<string, Session> Sessions = new ConcurrentDictionary<string, Session>();
        public static ConcurrentQueue<ReceivedLedger> Received = new ConcurrentQueue<ReceivedLedger>();
        public static ConcurrentDictionary<string, DateTime> DelayedUntil = new ConcurrentDictionary<string, DateTime>();
        public static ConcurrentQueue<JObject> InvalidFiles = new ConcurrentQueue<JObject>();
        public static ConcurrentQueue<JObject> UpdateNotifications = new ConcurrentQueue<JObject>();
        public static ConcurrentQueue<JObject> Logs = new ConcurrentQueue<JObject>();

        private static readonly ConcurrentDictionary<DateTime, RsaKey> DayKeys = new ConcurrentDictionary<DateTime, RsaKey>();

        /// <summary>
        /// The key pair of the day, made on the day's first session.
        /// </summary>
        public static RsaKey DayKey() => DayKeys.GetOrAdd(DateTime.Today, _ => RsaKey.Generate(2048));
    }
}
