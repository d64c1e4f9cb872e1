using System.Data.SqlClient;

namespace Selvavex.Framework.SqlServer.ScriptsHelper
{
    /// <summary>
    /// 参数化脚本
    /// </summary>
    public interface ITemplateScript
    {
        /// <summary>
        /// 获取脚本模板参数的集合，使用脚本前请首先给模板参数赋值
        /// </summary>
        TemplateParameterCollection TemplateParameters { get; }
    }

    /// <summary>
    /// 脚本
    /// </summary>
    public interface IScript
    {
        /// <summary>
        /// 执行此脚本
        /// </summary>
        int Execute(SqlTransaction transaction);
    }
}
