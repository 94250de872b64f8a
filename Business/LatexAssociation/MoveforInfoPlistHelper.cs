/*
 * GetMoveforItems parses the embedded plist again on every call and returns one MoveforItem per
 * dict, in array order. It finds each value through the element right after its key and reads that
 * value as text, so a dict without a keyword or movefor key makes SelectSingleNode return null,
 * and InnerText then throws.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LatexAssociation
{
    /// <summary>
    /// 读取随Business.dll发布的MoveforInfo.plist：一个array，每个dict有keyword和movefor
    /// </summary>
    public class MoveforInfoPlistHelper
    {
        public List<MoveforItem> GetMoveforItems()
        {
            XmlDocument doc = new XmlDocument();
            using (Stream stream = typeof(MoveforInfoPlistHelper).Assembly.GetManifestResourceStream("Business.LatexAssociation.MoveforInfo.plist"))
            {
                doc.Load(stream);
            }
            List<MoveforItem> items = new List<MoveforItem>();
            foreach (XmlNode dict in doc.SelectNodes("/plist/array/dict"))
            {
                // plist的dict里每个值紧跟在它的key后面
                items.Add(new MoveforItem
                {
                    keyword = dict.SelectSingleNode("key[.='keyword']/following-sibling::*[1]").InnerText,
                    movefor = dict.SelectSingleNode("key[.='movefor']/following-sibling::*[1]").InnerText
                });
            }
            return items;
        }
    }
}
