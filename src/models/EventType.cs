/*
 * Lists severity levels for registrar events: none, critical or informational.
 */
namespace LibRro.models
{
    public enum EventType
    {
        Void = 0,
        Critical = 1,
        Info = 2
    };
}
