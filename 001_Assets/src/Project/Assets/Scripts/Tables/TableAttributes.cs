/*
 * Defines marker attributes for serialized fields: a flag enum selector with an optional enum
 * name, a world map event field carrying an argument type, and a scene field.
 */
using System;
using UnityEngine;

namespace BravelandOnline
{
    public class EnumFlagAttribute : PropertyAttribute
    {
        public string enumName;

        public EnumFlagAttribute()
        {
        }

        public EnumFlagAttribute(string name)
        {
            enumName = name;
        }
    }

    public class WorldMapEventAttribute : PropertyAttribute
    {
        public WorldMapEventAttribute(Type argument)
        {
            Argument = argument;
        }

        public WorldMapEventAttribute()
        {
            // Without a given type, the argument type defaults to object.
            Argument = typeof(object);
        }

        public Type Argument { get; private set; }
    }

    public class SceneAttribute : PropertyAttribute
    {
        public SceneAttribute()
        {
        }
    }
}
