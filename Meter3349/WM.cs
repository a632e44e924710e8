namespace Meter3349
{
    /// <summary>
    /// Window message codes for NativeMethods.MessageHandler. No code is handled yet, so none is
    /// listed.
    /// </summary>
    internal enum WM
    {
    }
}
