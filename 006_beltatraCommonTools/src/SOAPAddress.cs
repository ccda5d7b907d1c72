/*
 * Holds and validates an address made of the prefix "uic:", a 10-digit UIC and an optional 2-digit
 * workplace number. It is parsed from text or built from parts, and ToString turns it back into
 * text.
 */
using System;
using System.Text.RegularExpressions;

namespace beltatra.Common.Tools
{
    public class SoapAddress
    {
        public static readonly String PREFIX = "uic:";
        /// <summary>
        /// Static fields initialize in textual order, so the prefix and lengths must stay above the
        /// regexes built from them.
        /// </summary>
        public static readonly int PREFIX_LENGTH = PREFIX.Length;

        public static readonly int UIC_LENGTH = 10;
        public static readonly int WP_LENGTH = 2;

        public static readonly Regex REGEX_FULL = new Regex(
            "^" + PREFIX + "\\d{" + UIC_LENGTH + "}(\\d{" + WP_LENGTH + "})?$");
        public static readonly Regex REGEX_UIC = new Regex("^\\d{" + UIC_LENGTH + "}$");
        public static readonly Regex REGEX_WP = new Regex("^(\\d{" + WP_LENGTH + "})?$");

        private String _UIC = "";

        public String UIC
        {
            get
            {
                return _UIC;
            }
            set
            {
                // Null is checked first because Regex.IsMatch throws on a null input.
                if (value == null || !IsCorrectlyFormattedUIC(value))
                    throw new ArgumentException(string.Format(Properties.Resource.beltatraCommonWrongUICFormat, UIC_LENGTH));
                _UIC = value;
            }
        }
        private String _WPNumber = "";

        public String WPNumber
        {
            get
            {
                return _WPNumber;
            }
            set
            {
                if (value != null && !REGEX_WP.IsMatch(value))
                    throw new ArgumentException(string.Format(Properties.Resource.beltatraCommonWrongWorkPlaceNumberFormat, WP_LENGTH));
                // Null stores an empty number; otherwise only an empty string or exactly two
                // digits is accepted.
                _WPNumber = value ?? "";
            }
        }

        public SoapAddress(String uic, String wp_number)
        {
            UIC = uic;
            WPNumber = wp_number;
        }

        public SoapAddress(String soap_address_string)
        {
            if (soap_address_string == null || !REGEX_FULL.IsMatch(soap_address_string))
                throw new ArgumentException(string.Format(Properties.Resource.beltatraCommonWrongSOAPAddressFormat, PREFIX, UIC_LENGTH, WP_LENGTH));
            // Example: "uic:012345678907" gives UIC "0123456789" and WPNumber "07". Without the
            // last two digits the remainder is empty and WPNumber stays empty.
            UIC = soap_address_string.Substring(PREFIX_LENGTH, UIC_LENGTH);
            WPNumber = soap_address_string.Substring(PREFIX_LENGTH + UIC_LENGTH);
        }

        public override String ToString()
        {
            return PREFIX + UIC + WPNumber;
        }

        /// <summary>
        /// Returns null instead of throwing when the text does not match the full format.
        /// </summary>
        public static SoapAddress tryParse(String address)
        {
            SoapAddress soapAddr = null;
            try
            {
                soapAddr = new SoapAddress(address);
            }
            catch {}
            return soapAddr;
        }

        public static bool IsCorrectlyFormattedUIC(String uic)
        {
            return REGEX_UIC.IsMatch(uic);
        }
    }
}
