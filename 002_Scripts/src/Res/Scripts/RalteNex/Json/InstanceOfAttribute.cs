/*
 * PropertyAttribute carrying one base Type, fixed at construction, as field metadata.
 */
using System;
using UnityEngine;

namespace RalteNex
{
  public class InstanceOfAttribute : PropertyAttribute
  {
    public readonly Type baseType;
    
    public InstanceOfAttribute(Type baseType)
    {
      this.baseType = baseType;
    }
  }
}
