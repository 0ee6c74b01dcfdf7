/*
 * Names the document states that a registrar reports in the low four bits of status byte 2, which
 * RroDetails casts to this enum.
 */
namespace LibRro
{
    public enum DocumentState
    {
        DocumentClosed = 0b0000,
        TradeCheckHeaderPrinted = 0b0001,
        TradeOperationDone = 0b0010,
        PaymentStage = 0b0011,
        Commit = 0b0100,
        ServiceCheckOpened = 0b0101,
        DiscountMade = 0b0110,
        CollectionOpened = 0b0111,
        CancellationMode = 0b1001,
    }
}
