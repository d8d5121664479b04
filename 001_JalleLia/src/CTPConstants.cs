/*
 * Holds a shared string code named for cash or check payments.
 */
namespace JalleLia
{
    public class CTPConstants
    {
        public const string CashOrCheckCode = "CHC";
    }
}
