/*
 * Walks a binary tree of IntensityValue nodes in breadth-first order, starting at a root whose
 * value is 128. Each MoveNext goes to the next node at the same depth or, after the rightmost
 * node, to the leftmost node one level deeper.
 */
namespace Common.UI.Helpers
{
    public class IntensityValueWalker
    {
        public IntensityValueWalker()
        {
            this.Current = new IntensityValue(null, 128, 1);
        }

        public IntensityValue Current { get; set; }

        public void MoveNext()
        {
            if (Current.Parent == null)
            {
                Current = Current.ChildA;
                return;
            }
            if (Current.Parent.ChildA == Current)
            {
                Current = Current.Parent.ChildB;
                return;
            }
            // Counts the levels climbed so that the same number of ChildA steps returns to the
            // same depth. At the root one extra level is added; for example, from the root's
            // ChildB it descends twice, to its ChildA's ChildA.
            int parentLVs = 1;
            Current = Current.Parent;
            while (Current.Parent != null && Current == Current.Parent.ChildB)
            {
                this.Current = this.Current.Parent;
                parentLVs++;
            }
            if (Current.Parent != null)
            {
                this.Current = this.Current.Parent.ChildB;
            }
            else
            {
                ++parentLVs;
            }
            for (int i = 0; i < parentLVs; i++)
            {
                Current = Current.ChildA;
            }
        }
    }
}
