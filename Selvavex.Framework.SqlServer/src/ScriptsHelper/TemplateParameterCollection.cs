using System;
using System.Collections.ObjectModel;

namespace Selvavex.Framework.SqlServer.ScriptsHelper
{
    /// <summary>
    /// 脚本模板参数：脚本中以 {Name} 书写的占位符，执行前替换为 Value
    /// </summary>
    public class TemplateParameter
    {
        /// <summary>
        /// 创建一个模板参数
        /// </summary>
        /// <param name="name">参数名（不含花括号），例如 owner</param>
        /// <param name="value">参数值，例如 dbo</param>
        public TemplateParameter(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            Name = name;
            Value = value;
        }

        /// <summary>
        /// 参数名
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 参数值
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// 模板参数的集合，按参数名（不区分大小写）索引
    /// </summary>
    public class TemplateParameterCollection : KeyedCollection<string, TemplateParameter>
    {
        public TemplateParameterCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }

        protected override string GetKeyForItem(TemplateParameter item)
        {
            return item.Name;
        }
    }
}
