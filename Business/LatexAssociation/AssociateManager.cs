/*
 * Loads the embedded LaTeX command table once and answers completion queries from it. The private
 * constructor keeps every non-empty line that does not start with #, and ShareInstance builds that
 * single instance on its first call. AssociaText takes the command typed at the end of the input
 * and scans the kept lines in file order, so results follow table order, except that vector forms
 * can be moved ahead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Business.JsonData;

namespace LatexAssociation
{
    /// <summary>
    /// LaTeX联想：按正在输入的命令，从随Business.dll发布的命令表LatexCommands.txt里找出候选模板
    /// </summary>
    public class AssociateManager
    {
        private static AssociateManager _instance;

        /// <summary>
        /// 命令表的行，按文件里的顺序；⬚是占位处，以*开头的是向量写法
        /// </summary>
        private readonly List<string> lines = new List<string>();

        private AssociateManager()
        {
            // The table is read as UTF-8 because the templates contain the ⬚ placeholder
            // character.
            using (Stream stream = typeof(AssociateManager).Assembly.GetManifestResourceStream("Business.LatexAssociation.LatexCommands.txt"))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length > 0 && !line.StartsWith("#"))
                    {
                        lines.Add(line);
                    }
                }
            }
        }

        public static AssociateManager ShareInstance()
        {
            // Only the first call reads the resource; every later call returns the same list.
            if (_instance == null)
            {
                _instance = new AssociateManager();
            }
            return _instance;
        }

        /// <summary>
        /// 取latex末尾正在输入的命令（如"x+\fr"里的"\fr"），返回以它开头的模板；\begin{环境}也按环境名匹配（"\pm"找到pmatrix）。
        /// vector为true时向量写法排在最前。没有命令或没有匹配时返回空表。
        /// </summary>
        public List<Associate> AssociaText(string latex, bool vector)
        {
            List<Associate> result = new List<Associate>();
            // The pattern needs a backslash, at least one ASCII letter and then the end of the
            // text. For example, "x+\fr" yields "\fr", while "\frac x" and a lone backslash give
            // no match and so an empty list.
            Match typed = Regex.Match(latex ?? "", @"\\[a-zA-Z]+$");
            if (!typed.Success)
            {
                return result;
            }
            string keyword = typed.Value;
            int vectorCount = 0;
            foreach (string line in lines)
            {
                bool isVector = line.StartsWith("*");
                string template = isVector ? line.Substring(1) : line;
                // Besides a plain prefix match, a \begin{ line matches when the text after its
                // first 7 characters starts with the keyword minus its backslash; for example,
                // "\pm" tests "pm" against "pmatrix}…".
                bool matched = template.StartsWith(keyword, StringComparison.Ordinal)
                    || (template.StartsWith(@"\begin{", StringComparison.Ordinal) && template.Substring(7).StartsWith(keyword.Substring(1), StringComparison.Ordinal));
                if (!matched)
                {
                    continue;
                }
                Associate associate = new Associate { keyword = keyword, latex = template };
                if (vector && isVector)
                {
                    // vectorCount keeps the moved vector forms in table order: the first goes to
                    // index 0 and the next to 1, ahead of every other result.
                    result.Insert(vectorCount++, associate);
                }
                else
                {
                    result.Add(associate);
                }
            }
            return result;
        }
    }
}
