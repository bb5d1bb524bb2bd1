/*
 * Marker attribute for classes only, not inherited by subclasses, and carrying no data.
 */
using System;

namespace Connect.Tools
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TrivialExceptionAttribute : Attribute
    {
        public TrivialExceptionAttribute() { }
    }
}
