/*
 * Checks AssociateManager.AssociaText against the embedded command table, and checks that
 * MoveforInfo.plist covers every template that has a placeholder. All tests share the instance
 * from ShareInstance, so the table is read only once.
 */
using System.Collections.Generic;
using System.Linq;
using Business.JsonData;
using LatexAssociation;
using Xunit;

namespace Tests.Formula
{
    public class LatexAssociationTests
    {
        [Fact]
        public void TheCommandTypedAtTheEndGivesItsTemplates()
        {
            List<Associate> result = AssociateManager.ShareInstance().AssociaText(@"x+\fr", false);
            Assert.Equal(@"\frac{⬚}{⬚}", result[0].latex);
            Assert.All(result, a => Assert.Equal(@"\fr", a.keyword));
            Assert.All(result, a => Assert.StartsWith(@"\fr", a.latex));
            // \begin{环境}按环境名匹配
            Assert.Contains(AssociateManager.ShareInstance().AssociaText(@"\pm", false), a => a.latex.StartsWith(@"\begin{pmatrix}"));
        }

        [Fact]
        public void VectorFormsComeFirstOnlyInAVectorContext()
        {
            List<Associate> plain = AssociateManager.ShareInstance().AssociaText(@"\v", false);
            List<Associate> vector = AssociateManager.ShareInstance().AssociaText(@"\v", true);
            Assert.Equal(@"\vec{⬚}", vector[0].latex);
            Assert.NotEqual(@"\vec{⬚}", plain[0].latex);
            // Sorting both lists by text shows that the vector flag only reorders the results and
            // never adds or drops one.
            Assert.Equal(plain.Select(a => a.latex).OrderBy(s => s), vector.Select(a => a.latex).OrderBy(s => s));
        }

        [Fact]
        public void NoCommandOrNoMatchGivesAnEmptyList()
        {
            Assert.Empty(AssociateManager.ShareInstance().AssociaText(@"\zzz", true));
            // Here \frac is followed by a space and x, so no command sits at the end of the text.
            Assert.Empty(AssociateManager.ShareInstance().AssociaText(@"\frac x", false));
            // A lone backslash has no letters after it, so the trailing-command pattern fails.
            Assert.Empty(AssociateManager.ShareInstance().AssociaText(@"\", false));
        }

        [Fact]
        public void EveryTemplateWithASlotHasAMoveToItsFirstSlot()
        {
            List<MoveforItem> items = new MoveforInfoPlistHelper().GetMoveforItems();
            // The plist keys replace each ⬚ with a space, so the key for \frac{⬚}{⬚} is "\frac{ }{
            // }".
            Assert.Equal("5", items.Single(i => i.keyword == @"\frac{ }{ }").movefor);
            // 各字母开头的模板合起来就是整个命令表
            IEnumerable<string> templates = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ"
                .SelectMany(c => AssociateManager.ShareInstance().AssociaText(@"\" + c, false))
                .Select(a => a.latex).Where(l => l.Contains("⬚"));
            foreach (string latex in templates)
            {
                // Single throws when a template has no plist entry or has two, so this checks both
                // coverage and uniqueness.
                MoveforItem item = items.Single(i => i.keyword == latex.Replace("⬚", " "));
                // movefor counts back from the end. For \frac{⬚}{⬚} the length is 11 and movefor
                // is 5, so latex[11 - 5] = latex[6] is the first ⬚.
                Assert.Equal('⬚', latex[latex.Length - int.Parse(item.movefor)]);
            }
        }
    }
}
