/*
 * Names every node kind in the box tree; LatexParser picks one per token or construct, such as
 * Fraction for \frac and Radical for \sqrt.
 */
namespace MindMath.Boxes
{
    /// <summary>
    /// 盒子的种类。Row是一行或一组（公式的行、花括号组、结构的参数、矩阵的行和单元格）。
    /// 从BigOperator起的成员是结构（Box.IsStructure按这个顺序判断）。
    /// </summary>
    public enum BoxType
    {
        Row,
        PlaceHolder,
        Char,
        Symbol,
        Space,
        Strut,
        Arrow,
        Stack,
        Type,
        VerticalCentered,
        BigOperator,
        Accent,
        OverBar,
        UnderLine,
        Vector,
        Fraction,
        Fenced,
        Radical,
        Scripts,
        Matrix
    }
}
