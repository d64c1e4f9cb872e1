/*
 * Runs T-SQL script text in a caller's transaction. Execute first puts each TemplateParameters
 * value in place of its {name} placeholders, then splits the result on GO lines and runs each
 * non-empty batch as its own command. Parameters must be added before Execute, because templating
 * happens only at that point and the stored text itself never changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Selvavex.Framework.SqlServer.ScriptsHelper
{
    /// <summary>
    /// 一个 T-SQL 脚本：由只含 GO 的行分隔成若干批，执行前以模板参数替换 {名称} 占位符
    /// </summary>
    public class Script : IScript, ITemplateScript
    {
        private readonly string text;
        /// <summary>
        /// Keyed by name without regard to case, so adding a second parameter whose name differs
        /// only in case throws ArgumentException.
        /// </summary>
        private readonly TemplateParameterCollection templateParameters = new TemplateParameterCollection();

        /// <summary>
        /// 以脚本文本创建脚本
        /// </summary>
        public Script(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }
            this.text = text;
        }

        /// <summary>
        /// 获取脚本模板参数的集合
        /// </summary>
        public TemplateParameterCollection TemplateParameters
        {
            get { return templateParameters; }
        }

        /// <summary>
        /// 在事务及其连接上逐批执行脚本（跳过空批），返回执行的批数
        /// </summary>
        public int Execute(SqlTransaction transaction)
        {
            if (transaction == null)
            {
                throw new ArgumentNullException("transaction");
            }
            int count = 0;
            // Batches are produced lazily, one per loop turn. If a batch fails it throws, and the
            // earlier batches have already run in the transaction; undoing them is up to the
            // caller's transaction.
            foreach (string batch in GetBatches(ApplyTemplate(text)))
            {
                using (SqlCommand command = new SqlCommand(batch, transaction.Connection, transaction))
                {
                    command.CommandType = CommandType.Text;
                    command.ExecuteNonQuery();
                }
                // Counts only batches that were executed; empty batches never reach this loop.
                count++;
            }
            return count;
        }

        /// <summary>
        /// 将每个 {名称}（名称不区分大小写）替换为对应模板参数的值
        /// </summary>
        private string ApplyTemplate(string script)
        {
            foreach (TemplateParameter parameter in templateParameters)
            {
                // A null value removes the placeholder.
                string value = parameter.Value ?? string.Empty;
                // The evaluator returns the value as is, so $ sequences in it are not read as
                // substitution references; IgnoreCase lets {OWNER} match a parameter named owner.
                script = Regex.Replace(script, Regex.Escape("{" + parameter.Name + "}"), match => value, RegexOptions.IgnoreCase);
            }
            return script;
        }

        /// <summary>
        /// 按只含 GO（不区分大小写，可有空白）的行拆分脚本，空批不返回
        /// </summary>
        private static IEnumerable<string> GetBatches(string script)
        {
            StringBuilder batch = new StringBuilder();
            using (StringReader reader = new StringReader(script))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // A line separates batches only if it is GO alone after trimming, so "GO 5"
                    // stays in the batch as text. Example: lines A, GO, blank, GO, B give two
                    // batches, A and B, each ending in a newline.
                    if (string.Equals(line.Trim(), "GO", StringComparison.OrdinalIgnoreCase))
                    {
                        if (batch.ToString().Trim().Length > 0)
                        {
                            yield return batch.ToString();
                        }
                        batch.Length = 0;
                    }
                    else
                    {
                        batch.AppendLine(line);
                    }
                }
            }
            // Text after the last GO, or the whole script when there is no GO, forms the final
            // batch.
            if (batch.ToString().Trim().Length > 0)
            {
                yield return batch.ToString();
            }
        }
    }
}
