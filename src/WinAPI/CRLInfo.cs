/*
 * Plain data holder for a parsed certificate revocation list: issuer, validity dates, the list's
 * serial number, and its revoked entries, each with its own extensions.
 */
using System;
using System.Collections.Generic;

namespace ZalroRio.WinAPI
{
  class CRLInfo
  {
    public CRLInfo()
    {
      // Entries starts as an empty list and has a private setter, so callers add to this list
      // instead of replacing it.
      Entries = new List<CRLEntry>();
    }

    public List<CRLEntry> Entries { get; private set; }

    public string Issuer { get; set; }

    public DateTime ValidFromDate { get; set; }

    public DateTime ValidToDate { get; set; }

    public string SerialNumber { get; set; }

    public class CRLEntry
    {
      public string SerialNumber { get; set; }

      public DateTime RevocationDate { get; set; }

      public List<CRLEntryExtension> Extensions { get; set; }

      public int GetReasonCode()
      {
        if (Extensions != null)
        {
          foreach (var extension in Extensions)
          {
            if (extension.Oid == "2.5.29.21")
            {
              return extension.RawData[2];
            }
          }
        }
        return 0;
      }

      public class CRLEntryExtension
      {
        public string Oid { get; set; }

        public byte[] RawData { get; set; }

        public bool IsCritical { get; set; }
      }
    }
  }
}
