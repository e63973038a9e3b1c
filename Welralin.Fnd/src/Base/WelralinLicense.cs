/*
 * Checks a signed licence key and reports which products it grants and their state.
 * ValidateLicense must run first: it picks the key, verifies its RSA signature and parses the
 * payload into products and a company name. Until then, CheckLicenseState reports NotInitialized.
 * CheckLicenseState then judges ActiveProduct against its expiry using GraceDays and WarningDays.
 * The two Get methods return the products according to where the key came from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Welralin.Fnd.Library;

namespace Welralin.Fnd.Base
{
    /// <summary>A product of a licence key and its state.</summary>
    public class WelralinProduct
    {
        public WELRALINProducts ProductID { get; set; }
        public string Name => ProductID.ToString();
        public DateTime ExpiryDate { get; set; }
        public WELRALINLicenseState Kind { get; set; }
        public WELRALINLicenseState State { get; set; }
    }

    /// <summary>
    /// The licence. A key is "payload.signature" (both Base64); the payload "Company;PRODUCT=yyyy-MM-dd[=Trial|Demo];..."
    /// must be signed by the maker's private key, which this project does not hold: only the public key is here,
    /// so no key made here passes. Without a key given, the user's key (Configuration\License) is used, else the company's.
    /// </summary>
    public class WelralinLicense
    {
        private const string PublicKey = "<RSAKeyValue><Modulus>rWLizL68ZyRcHiuNvkojNjWhDsX7zvBvcdTA0Yg4rM/Cga/SJCijCyCQKAHRpFata7MoOu7aV/g0oOVgnfYSMb4xDKDce7bdac6VuxGHd/tD2cK6Bc90fMHJcwvK60XrXBpiwnzluc/GSOMRiSaKtTGjSvlU7Owx/e3IR+7BcPXUYsASYcVF1TMco+XgImD0mC0wqbEe+QAhY8iwckPrWE9/DutZ48HCkR2SdcMX1aPLCNcMqgJpXPTKFmyqo4B9qvPpZJMRpjo9HbA8WF0tvkh5Xq74S9VfvZ1XqpHYhWiogVLUcABwtx5NAap7cm1RZulapfdfXaPvpx7F4hZlgQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        private List<WelralinProduct> _products = new List<WelralinProduct>();
        private string _source; // "user" or "machine" when the key came from the settings

        public WELRALINProducts ActiveProduct { get; set; }
        public int GraceDays { get; set; }
        public int WarningDays { get; set; }
        public string CompanyName { get; private set; } = string.Empty;
        public bool Validated { get; private set; }

        public bool ValidateLicense(string key = "", bool showMessage = true)
        {
            // Reset so that a key passed in leaves _source null, and both Get methods then return
            // all products.
            _source = null;
            if (string.IsNullOrEmpty(key))
            {
                key = WelralinRegistry.ReadCurrentUser("Configuration", "License", string.Empty, false);
                _source = "user";
            }
            // Reached only when no user key exists; a user key that is present but invalid is not
            // replaced by the machine key.
            if (string.IsNullOrEmpty(key))
            {
                key = WelralinRegistry.ReadLocalMachine("Configuration", "License", string.Empty);
                _source = "machine";
            }
            Validated = Verify(key, out string payload);
            // A failed check also drops the products and company name of any earlier key.
            _products = Validated ? Parse(payload) : new List<WelralinProduct>();
            if (!Validated)
            {
                CompanyName = string.Empty;
                // showMessage only chooses the trace level, Warning or Info.
                WelralinDebug.Instance.WriteLine("No valid licence key", showMessage ? WELRALINTraceStatus.Warning : WELRALINTraceStatus.Info);
            }
            return Validated;
        }

        private static bool Verify(string key, out string payload)
        {
            payload = null;
            // Exactly one dot is required; a null, empty or three-part key fails here.
            string[] parts = (key ?? string.Empty).Trim().Split('.');
            if (parts.Length != 2)
                return false;
            try
            {
                byte[] data = Convert.FromBase64String(parts[0]);
                byte[] signature = Convert.FromBase64String(parts[1]);
                using (var rsa = new RSACryptoServiceProvider())
                {
                    rsa.FromXmlString(PublicKey);
                    // The signature must be a SHA-256 PKCS#1 v1.5 signature over the decoded
                    // payload bytes, and it is checked with the public key alone.
                    if (!rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                        return false;
                }
                payload = Encoding.UTF8.GetString(data);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private List<WelralinProduct> Parse(string payload)
        {
            string[] fields = payload.Split(';');
            // The company is everything before the first ';'.
            CompanyName = fields[0];
            var products = new List<WelralinProduct>();
            foreach (string[] item in fields.Skip(1).Select(f => f.Split('=')))
            {
                // A field needs a product name known to WELRALINProducts, matched
                // case-insensitively, and an exact yyyy-MM-dd date; any other field is skipped
                // silently.
                if (item.Length < 2 || !Enum.TryParse(item[0], true, out WELRALINProducts id)
                    || !DateTime.TryParseExact(item[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime expiry))
                    continue;
                var kind = WELRALINLicenseState.Validated;
                // A third part such as "Trial" is read case-insensitively as the kind; a two-part
                // field keeps Validated.
                if (item.Length > 2)
                    Enum.TryParse(item[2], true, out kind);
                products.Add(new WelralinProduct { ProductID = id, ExpiryDate = expiry, Kind = kind });
            }
            return products;
        }

        /// <summary>The state of ActiveProduct in the validated key; past its date and the grace days it has expired.</summary>
        public WELRALINLicenseState CheckLicenseState()
        {
            if (!Validated)
                return WELRALINLicenseState.NotInitialized;
            var product = _products.FirstOrDefault(p => p.ProductID == ActiveProduct);
            if (product == null)
                return WELRALINLicenseState.NotActivated;
            // Counts whole days from today to the expiry date. With GraceDays 10, an expiry 3 days
            // past gives -3, which is Suspended, and 12 days past gives -12, which is Expired. On
            // the expiry day itself the count is 0 and the product still counts.
            int daysLeft = (product.ExpiryDate - DateTime.Today).Days;
            if (daysLeft < -GraceDays)
                return WELRALINLicenseState.Expired;
            if (daysLeft < 0)
                return WELRALINLicenseState.Suspended;
            // The warning is only traced: with WarningDays 14 and 5 days left it is written, and
            // the product's Kind is still returned.
            if (daysLeft <= WarningDays)
                WelralinDebug.Instance.WriteLine(string.Format("The licence of {0} expires in {1} days", product.Name, daysLeft), WELRALINTraceStatus.Warning);
            return product.Kind;
        }

        /// <summary>
        /// Returns a copy of the list, or an empty one when the key came from the local machine.
        /// </summary>
        public List<WelralinProduct> GetCurrentUserLicense() => _source == "machine" ? new List<WelralinProduct>() : _products.ToList();

        public List<WelralinProduct> GetLocalMachineLicense(string path) => _source == "user" ? new List<WelralinProduct>() : _products.ToList();
    }
}
