using System;
using System.Globalization;
using System.IO;
using System.Xml;
using obveza.Ufebs.Serialization;

namespace Transformator
{
    public static class Convertor
    {
        /// <summary>
        /// An XML date (yyyy-MM-dd) in printed form (dd.MM.yyyy); other text is given back as it is.
        /// </summary>
        public static string ConvertDate(string xmlDate)
        {
            DateTime d;
            if (!DateTime.TryParseExact(xmlDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return xmlDate;
            return d.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);
        }
    }

    public static class SAX
    {
        /// <summary>
        /// Reads a signed envelope (ED2001) forward only: the decoded Object goes to objectOut and the
        /// decoded authorization code (KA) to signOut.
        /// </summary>
        public static void ParseSigEnvelope(XmlReader xr, Stream objectOut, Stream signOut)
        {
            byte[] buf = new byte[4096];
            while (!xr.EOF)
            {
                if (xr.NodeType == XmlNodeType.Element && xr.NamespaceURI == XmlDocSerializer.Namespace &&
                    (xr.LocalName == "Object" || xr.LocalName == "KA"))
                {
                    Stream target = xr.LocalName == "Object" ? objectOut : signOut;
                    int n;
                    while ((n = xr.ReadElementContentAsBase64(buf, 0, buf.Length)) > 0)
                        target.Write(buf, 0, n);
                }
                else
                    xr.Read();
            }
        }
    }
}
