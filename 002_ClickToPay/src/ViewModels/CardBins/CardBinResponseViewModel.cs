using System;

namespace Zaldetia.ClickToPay.Api.Client.ViewModels.CardBins
{
    /// <summary>
    /// Type is nullable, so an absent value deserializes to null, not a default card type.
    /// </summary>
    public class CardBinResponseViewModel : BaseResponseViewModel
    {
        /// <summary>
        /// The type of bin
        /// </summary>
        public CardType? Type { get; set; }
    }
}
