/*
 * Two enums whose members carry Chinese EnumRemark text, and ToCnString, which looks up that text
 * for any enum value.
 */
using System;
using ValvoDex.ORM;

namespace ValvoDex.HiS.Inhos.Const
{
    /// <summary>
    /// 长期临时标志
    /// </summary>
    public enum StandingFlag
    {
        [EnumRemark("长期")]
        LongTerm = 901111
    }

    /// <summary>
    /// 主手术标志
    /// </summary>
    public enum MainOperation
    {
        [EnumRemark("主手术")]
        Main = 1
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// 枚举值的中文说明（EnumRemark）
        /// </summary>
        public static string ToCnString(this Enum value)
        {
            // For StandingFlag.LongTerm this passes "901111", which matches the member's decimal
            // value and returns its remark.
            return Utils.GetEnumRemarkByValue(value.GetType(), Convert.ToInt64(value).ToString());
        }
    }
}
