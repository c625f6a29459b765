/*
 * Typed reads over a name-to-object option map: a missing key or a null value yields the supplied
 * default, otherwise the stored object is cast directly.
 */
using System;
using System.Collections.Generic;

namespace valdavia.draft_preprocess.business.draft
{
    public class TOption : Dictionary<String, Object>
    {
        /// <summary>
        /// 获取字符串。
        /// </summary>
        public String asString(String aName, String aDefault = "")
        {
            if (false == TryGetValue(aName, out var lValue))
            {
                return aDefault;
            }
            if (lValue == null)
            {
                return aDefault;
            }
            return (string)lValue;
        }

        /// <summary>
        /// 获取整数。
        /// </summary>
        public int asInt(String aName, int aDefault = 0)
        {
            if (false == TryGetValue(aName, out var lValue))
            {
                return aDefault;
            }
            if (lValue == null)
            {
                return aDefault;
            }
            // The cast unboxes without conversion, so a value stored as another type, such as a
            // long read through asInt, throws InvalidCastException.
            return (int)lValue;
        }

        /// <summary>
        /// 获取bool。
        /// </summary>
        public bool asBoolean(String aName, bool aDefault = false)
        {
            if (false == TryGetValue(aName, out var lValue))
            {
                return aDefault;
            }
            if (lValue == null)
            {
                return aDefault;
            }
            return (bool)lValue;
        }
    }
}
