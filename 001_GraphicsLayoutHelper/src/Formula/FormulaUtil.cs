/*
 * Builds the path of the rich-text editor page under the application's startup folder.
 */
using System;

using System.Windows.Forms;
using DAL;

namespace GraphicsLayoutHelper.Formula
{
    public class FormulaUtil
    {
        public static string GetFormulaWebAddress()
        {
            return Application.StartupPath + @"\Formula\RichTextEditor\Index.html";

        }

    }
}
