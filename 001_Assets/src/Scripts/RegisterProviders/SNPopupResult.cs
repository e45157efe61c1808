/*
 * A popup outcome: Unknown (0, the default), Selected or Closed.
 */
namespace BravelandOnline.Core
{
    public enum SNPopupResult
    {
        Unknown = 0,
        Selected,
        Closed,
    }
}
