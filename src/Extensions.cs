/*
 * Turns a DocumentState into the Ukrainian label shown for it, and tests whether a four-character
 * device error code means success. Analyze uses Valid on every response's error code.
 */
using Newtonsoft.Json;

namespace LibRro
{
    public static class Extensions
    {
        public static string GetLocalized(this DocumentState state)
        {
            switch (state)
            {
                case DocumentState.DocumentClosed:
                    return "зачинено";
                case DocumentState.TradeCheckHeaderPrinted:
                    return "надруковано заголовок чеку";
                case DocumentState.TradeOperationDone:
                    return "операція продажу здійснена";
                case DocumentState.PaymentStage:
                    return "стан оплати";
                case DocumentState.Commit:
                    return "підтвердження";
                case DocumentState.ServiceCheckOpened:
                    return "відкрито нефіскальний чек";
                case DocumentState.DiscountMade:
                    return "надано знижку";
                case DocumentState.CollectionOpened:
                    return "відкритий чек внесення/вилучення";
                case DocumentState.CancellationMode:
                    return "режим скасування";
                default:
                    // Any DocumentState without its own case, including values added later, falls
                    // back to this label instead of throwing.
                    return "невідомо";
            }
        }

        public static bool Valid(this string errorCode)
        {
            // Only the exact string "0000" counts as success; null, "000" or "0000 " all give
            // false.
            return errorCode == "0000";
        }
    }
}
