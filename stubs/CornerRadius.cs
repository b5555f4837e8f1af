// Stand-in for WPF's System.Windows.CornerRadius, the one WPF value type that the model uses.
// It is compiled only into the net10.0 build of CS.BusinessLayer (the one the tests run on Linux);
// the net10.0-windows build sets UseWPF and takes the real type.
namespace System.Windows
{
    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius)
        {
            TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius;
        }

        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }
}
