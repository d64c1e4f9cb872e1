/*
 * Loads a T-SQL script embedded in this assembly by the end of its resource name and runs it
 * through Script in the caller's transaction. Every {owner} placeholder is replaced with the given
 * schema owner first. The returned count is the number of non-empty batches executed.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Text;

namespace Selvavex.Framework.SqlServer.ScriptsHelper
{
    /// <summary>
    /// 执行嵌入到本程序集的安装脚本
    /// </summary>
    public static class ScriptHelper
    {
        /// <summary>
        /// 脚本中表示架构所有者的模板参数名，书写为 {owner}
        /// </summary>
        public const string OwnerParameterName = "owner";

        /// <summary>
        /// 在事务中执行名称以 "." + scriptName 结尾的嵌入脚本，模板参数 owner 取 owner 的值
        /// </summary>
        /// <param name="scriptName">脚本名，例如 StoredProcedures.sql</param>
        /// <param name="transaction">执行脚本的事务</param>
        /// <param name="owner">架构所有者，例如 dbo</param>
        /// <returns>执行的批数</returns>
        public static int ExecuteScript(string scriptName, SqlTransaction transaction, string owner)
        {
            Script script = new Script(UnpackEmbeddedScript(scriptName));
            // A fresh Script has no parameters yet, so this Add cannot clash; a null owner
            // replaces {owner} with nothing.
            script.TemplateParameters.Add(new TemplateParameter(OwnerParameterName, owner));
            return script.Execute(transaction);
        }

        /// <summary>
        /// 读取名称以 "." + scriptName 结尾的嵌入资源的文本
        /// </summary>
        private static string UnpackEmbeddedScript(string scriptName)
        {
            // Empty names are rejected too, although the exception type speaks of a null argument.
            if (string.IsNullOrEmpty(scriptName))
            {
                throw new ArgumentNullException("scriptName");
            }
            Assembly assembly = typeof(ScriptHelper).Assembly;
            // The first name listed by GetManifestResourceNames that ends with the suffix wins,
            // ignoring case; the leading dot keeps Procedures.sql from matching
            // StoredProcedures.sql.
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith("." + scriptName, StringComparison.OrdinalIgnoreCase))
                {
                    using (Stream stream = assembly.GetManifestResourceStream(name))
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
            // Reached only when no embedded resource ends with the suffix.
            throw new FileNotFoundException(string.Format("未找到嵌入的脚本:{0}", scriptName), scriptName);
        }
    }
}
