using System;
using System.Linq;
using System.Xml.Serialization;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels
{
    /// <summary>
    /// A view model representing the input to override the flat/percentage fees for a given company
    /// </summary>
    [XmlRoot(ElementName = "Request")]
    public class SetFeeRequestViewModel : BaseRequestViewModel
    {
        /// <summary>
        /// Backed by a field so the setter can upper-case every assigned value, including values
        /// set during XML deserialization.
        /// </summary>
        private string _companyId;
        /// <summary>
        /// The 4-character alpha-numeric code of the company
        /// </summary>
        public string CompanyId
        {
            get => _companyId;
            // Upper-cases with the current culture; assigning null throws NullReferenceException.
            set => _companyId = value.ToUpper();
        }
        /// <summary>
        /// The SleMANAGER PscCore.Constants.EasyPayPaymentType flags to use these fees for. Null ignores the payment types
        /// </summary>
        public string PaymentType { get; set; }
        /// <summary>
        /// Overriden flat fee value (null desn't override)
        /// </summary>
        public decimal? FeeFlat { get; set; }
        /// <summary>
        /// Overriden percentage fee value (null desn't override)
        /// </summary>
        public decimal? FeePercentage { get; set; }
        /// <summary>
        /// Parse enum flags
        /// </summary>
        /// <typeparam name="T">The enum type</typeparam>
        /// <param name="val">The flag association value</param>
        /// <param name="or">The logical or flag combinator</param>
        /// <param name="caseSensitive">Whether or not the flags are case-sensitive</param>
        /// <returns>The flags</returns>
        public static T ParseFlagsEnum<T>(string val, Func<T, T, T> or, bool caseSensitive = false) where T : struct
        {
            // Starts from the enum's zero value, so each recognised name only adds flags.
            T retval = default;
            // Parts are not trimmed, so "A | B" looks up "A " and "B" and throws on the first.
            var enumStringRepresentations = val.Split('|');
            // Two members that share a value, or names that match once upper-cased, make
            // ToDictionary throw ArgumentException.
            var enumValuesByName = Enum.GetValues(typeof(T)).Cast<T>()
                .ToDictionary(x =>
                {
                    var name = Enum.GetName(typeof(T), x);
                    if (!caseSensitive)
                        name = name.ToUpper();
                    return name;
                });
            // With members A = 1 and B = 2, case-insensitive "a|B" gives or(or(0, A), B) = 3.
            foreach (var enumString in enumStringRepresentations)
            {
                var key = caseSensitive ? enumString : enumString.ToUpper();
                if (enumValuesByName.ContainsKey(key))
                    retval = or(retval, enumValuesByName[key]);
                else
                    throw new Exception("Payment type not recognized: " + enumString);
            }
            return retval;
        }
    }
}
