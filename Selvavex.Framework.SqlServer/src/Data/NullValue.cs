/*
 * Defines sentinel values that stand for database NULL in non-nullable types and IsNull checks
 * that test for them. DataHelper.ReadDate falls back to NullDateTime, and the DataHelper.CheckNull
 * overloads use these checks to turn the sentinels back into null.
 */
using System;

namespace Selvavex.Framework.SqlServer.Data
{
    internal static class NullValue
    {
        /// <summary>
        /// 表示数据库中的 <see cref="DateTime" /> 空值
        /// </summary>
        public static DateTime NullDateTime
        {
            // DateTime cannot be a const, so the sentinel is exposed as a property instead.
            get { return DateTime.MinValue; }
        }

        /// <summary>
        /// 表示数据库中的 <see cref="Int32" /> 空值
        /// </summary>
        public const int NullInt32 = Int32.MinValue;

        /// <summary>
        /// 表示数据库中的 <see cref="double"/> 空值
        /// </summary>
        public const double NullDouble = double.NaN;


        public static bool IsNull(int number)
        {
            return (number == NullInt32);
        }

        public static bool IsNull(double number)
        {
            // NaN never compares equal to itself, so the test must use IsNaN rather than comparing
            // with NullDouble.
            return Double.IsNaN(number);
        }

        public static bool IsNull(DateTime dateTime)
        {
            return dateTime == NullDateTime;
        }

        public static bool IsNull(Guid guid)
        {
            return guid == Guid.Empty;
        }
    }
}
