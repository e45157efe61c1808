using UnityEngine;

namespace RalteNex
{
    /// <summary>
    /// Marks the field or property containing a localization key or a string template with localization keys, etc.
    /// i.e. "Hello, {User.Name}" where "User.Name" is a key to be replaced with a target locale
    /// </summary>
    public class LocalizedTextAttribute: PropertyAttribute
    {
        /// <summary>
        /// No parameters; the attribute only tags the member.
        /// </summary>
        public LocalizedTextAttribute()
        {
        }
    }
}
