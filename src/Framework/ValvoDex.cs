/*
 * Shared helpers: a warning box, the database's local time as text, EnumRemark lookup by numeric
 * value, and process-wide fields for the current user.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace ValvoDex
{
    /// <summary>
    /// 消息提示
    /// </summary>
    public static class Message
    {
        /// <summary>
        /// 显示警告消息框
        /// </summary>
        public static void ShowWarning(string text)
        {
            MessageBox.Show(text, "警告", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }

    /// <summary>
    /// 公共方法
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// 数据库当前时间
        /// </summary>
        public static string SysDate
        {
            // SQLite's clock is used instead of the local machine's; the result is text in the
            // form yyyy-MM-dd HH:mm:ss with no time zone.
            get { return ValvoDex.ORM.Database.Query("SELECT datetime('now', 'localtime')").Rows[0][0].ToString(); }
        }

        /// <summary>
        /// 根据枚举值取得枚举成员的EnumRemark说明
        /// </summary>
        public static string GetEnumRemarkByValue(Type enumType, string value)
        {
            // Each public static field of an enum is one member. Values are compared as decimal
            // Int64 text, so pass "1", not "01" or a member name. No match, or a match with no
            // attribute, gives an empty string, and with duplicate values the first field returned
            // wins.
            foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (Convert.ToInt64(field.GetValue(null)).ToString() == value)
                {
                    ValvoDex.ORM.EnumRemarkAttribute remark = (ValvoDex.ORM.EnumRemarkAttribute)Attribute.GetCustomAttribute(field, typeof(ValvoDex.ORM.EnumRemarkAttribute));
                    return remark == null ? string.Empty : remark.Remark;
                }
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// 当前登录用户，由宿主程序在登录时设置
    /// </summary>
    public static class User
    {
        public static string Id { get; set; }
        public static string Code { get; set; }
        public static string Name { get; set; }
        public static string DeptId { get; set; }
        public static string DeptName { get; set; }
    }
}
