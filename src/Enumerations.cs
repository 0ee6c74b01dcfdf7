namespace LibRro
{
    /// <summary>
    /// Imported with 'using static' by Extensions and MessageQueueManager; it holds no members yet.
    /// </summary>
    public static class Enumerations
    {
    }
}
