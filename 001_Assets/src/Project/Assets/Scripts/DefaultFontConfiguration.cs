/*
 * Subclasses PPDefaultFontConfiguration without adding or overriding anything.
 */
using RalteNex;

namespace BravelandOnline
{
    public class DefaultFontConfiguration : PPDefaultFontConfiguration
    {
    }
}
