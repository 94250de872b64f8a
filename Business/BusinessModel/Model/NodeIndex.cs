namespace Business.BusinessModel.Model
{
    /// <summary>
    /// 节点在父节点下的位置：左侧子节点中的序号、右侧子节点中的序号（不在该侧为-1）和全部子节点中的序号
    /// </summary>
    public class NodeIndex
    {
        public NodeIndex(int leftIndex, int rightIndex, int totalIndex)
        {
            LeftIndex = leftIndex;
            RightIndex = rightIndex;
            TotalIndex = totalIndex;
        }

        public int LeftIndex { get; }

        public int RightIndex { get; }

        public int TotalIndex { get; }

        /// <summary>
        /// 是否同一位置。父节点是根节点时，左右两侧的序号也要相同。
        /// </summary>
        public bool EqualsTo(NodeIndex other, bool parentIsRoot = false)
        {
            if (other == null || other.TotalIndex != TotalIndex)
            {
                return false;
            }
            return !parentIsRoot || (other.LeftIndex == LeftIndex && other.RightIndex == RightIndex);
        }
    }
}
