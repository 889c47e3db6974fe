/*
 * Enums for a generator's operating mode and its on/off control.
 */
namespace syroNex
{
    #region Enums
    public enum eGeneratorMode
    {
        auto,
        stop,
        manual
    }
    public enum eGeneratorControl
    {
        off,
        on
    }

    #endregion
}
