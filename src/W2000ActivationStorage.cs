/*
 * Holds activation data: a profile of person, organization, reference and logo fields; a stored
 * record that carries that profile with request bytes, timestamps and sent and activated state;
 * and a read-only pending request built from a parsed key/value map. The pending request takes its
 * ID, hash, kind, format and client count from the map, and its timing and status from the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Web.Script.Serialization;

namespace SchiesssportManagerW
{
    public sealed class W2000ActivationProfile
    {
        public string FirstName = "";
        public string LastName = "";
        public string Street = "";
        public string PostalCode = "";
        public string City = "";
        public string Email = "";
        public string Phone = "";
        public string OrganizationName = "";
        public string OrganizationPostalCode = "";
        public string OrganizationCity = "";
        public string OrganizationEmail = "";
        public string CustomerReference = "";
        public string OrderReference = "";
        public string LogoLeftPngBase64 = "";
        public string LogoRightPngBase64 = "";
        public bool LogoSelectionInitialized;

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every field is a string or bool, so assigning
        /// a field on the copy leaves the original unchanged.
        /// </summary>
        internal W2000ActivationProfile Copy()
        {
            return (W2000ActivationProfile)MemberwiseClone();
        }
    }

    public sealed class W2000ActivationStorage
    {
        public int Format = 1;
        public long Revision;
        public W2000ActivationProfile Profile = new W2000ActivationProfile();
        /// <summary>
        /// Starts as null, unlike the string fields, and each DateTime field stays
        /// DateTime.MinValue until it is assigned.
        /// </summary>
        public byte[] RequestBytes;
        public DateTime CreatedUtc;
        public bool Sent;
        public DateTime SentUtc;
        public DateTime ActivatedUtc;
        public string ActivatedLicenseId = "";
    }

    internal sealed class W2000PendingActivationRequest
    {
        /// <summary>
        /// If any of the five keys is missing, the indexer throws KeyNotFoundException.
        /// ADDITIONAL_CLIENTS is parsed with the invariant culture, so "3" gives 3 in any locale,
        /// and non-numeric text throws FormatException.
        /// </summary>
        internal W2000PendingActivationRequest(string text, Dictionary<string, string> values, DateTime createdUtc, bool sent, DateTime sentUtc, string activatedLicenseId, DateTime activatedUtc)
        {
            RequestId = values["REQUEST_ID"];
            RequestText = text;
            Sha256 = values["SHA256"];
            Kind = values["KIND"];
            Format = values["FORMAT"];
            AdditionalClients = int.Parse(values["ADDITIONAL_CLIENTS"], CultureInfo.InvariantCulture);
            CreatedUtc = createdUtc;
            Sent = sent;
            SentUtc = sentUtc;
            ActivatedLicenseId = activatedLicenseId;
            ActivatedUtc = activatedUtc;
        }

        /// <summary>
        /// The setters are private, so only the constructor sets these values.
        /// </summary>
        internal string RequestId { get; private set; }

        internal string RequestText { get; private set; }

        internal string Sha256 { get; private set; }

        internal string Kind { get; private set; }

        internal string Format { get; private set; }

        internal int AdditionalClients { get; private set; }

        internal DateTime CreatedUtc { get; private set; }

        internal bool Sent { get; private set; }

        internal DateTime SentUtc { get; private set; }

        internal string ActivatedLicenseId { get; private set; }

        internal DateTime ActivatedUtc { get; private set; }
    }
}
