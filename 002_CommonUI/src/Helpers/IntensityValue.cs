using System;

namespace Common.UI.Helpers
{
    /// <summary>
    /// A node of the binary tree of colour intensities: the root is 128, and each node's children lie
    /// 2^(7 - level) below (ChildA) and above (ChildB) it, so each level halves the gaps left by the ones before.
    /// </summary>
    public class IntensityValue
    {
        private IntensityValue _childA;
        private IntensityValue _childB;

        public IntensityValue(IntensityValue parent, int value, int level)
        {
            Parent = parent;
            Value = value;
            Level = level;
        }

        public IntensityValue Parent { get; }

        public int Value { get; }

        public int Level { get; }

        public IntensityValue ChildA => _childA ?? (_childA = new IntensityValue(this, Value - Step, Level + 1));

        public IntensityValue ChildB => _childB ?? (_childB = new IntensityValue(this, Value + Step, Level + 1));

        private int Step => (int)Math.Pow(2, 7 - Level);
    }
}
