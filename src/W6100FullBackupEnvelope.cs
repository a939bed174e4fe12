/*
 * XML-serialisable container for a full backup: contract and version text, UTC creation time, and
 * a payload carried as Base64 with its SHA-256 digest.
 */
using System;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace SchiesssportManagerW
{
    [Serializable]
    [XmlRoot("W-VOLLSICHERUNG")]
    public sealed class W6100FullBackupEnvelope
    {
        public string Contract { get; set; }
        public string ProductVersion { get; set; }
        public DateTime CreatedUtc { get; set; }
        public string PayloadSha256 { get; set; }
        public string PayloadBase64 { get; set; }
        /// <summary>
        /// Every string property starts as an empty string rather than null.
        /// </summary>
        public W6100FullBackupEnvelope()
        {
            Contract = "";
            ProductVersion = "";
            PayloadSha256 = "";
            PayloadBase64 = "";
        }
    }
}
