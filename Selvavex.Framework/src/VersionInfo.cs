/*
 * Reports the engine version from this assembly's metadata, caches it after the first read and
 * formats it as display text.
 */
using System;
using System.Globalization;

namespace Selvavex.Framework
{
    /// <summary>
    /// 版本管理器
    /// </summary>
    public class VersionInfo
    {
        /// <summary>
        /// FrameworkVersion fills this lazily. Concurrent first reads may each load it, and every
        /// one stores the same value.
        /// </summary>
        private static Version _version = null;

        /// <summary>
        /// 返回Blog引擎版本
        /// </summary>
        public static Version FrameworkVersion
        {
            get
            {
                if (_version == null)
                {
                    _version = typeof(VersionInfo).Assembly.GetName().Version;
                }
                return _version;
            }
        }

        /// <summary>
        /// 返回Blog引擎版本文本
        /// </summary>
        public static string VersionText
        {
            get
            {
                return String.Format(CultureInfo.InvariantCulture, "Selvavex.MVC引擎 {0}", FrameworkVersion);
            }
        }
    }
}
