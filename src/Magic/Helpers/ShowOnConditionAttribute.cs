using System;
using UnityEngine;

namespace Magic.Helpers
{
    /// <summary>
    /// Inspector-only marker: shows the field depending on the bool field named field compared
    /// with value. It changes nothing at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ShowOnConditionAttribute : PropertyAttribute
    {
        public readonly string field;
        public readonly bool value;

        public ShowOnConditionAttribute(string field, bool value)
        {
            this.field = field;
            this.value = value;
        }
    }
}
