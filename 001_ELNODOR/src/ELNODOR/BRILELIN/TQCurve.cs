/*
 * A ZedGraph line curve built from paired x and y arrays, whose point symbols start hidden at size
 * zero.
 */
using System.Drawing;
using ZedGraph;

namespace ELNODOR.BRILELIN
{
    class TQCurve : LineItem
    {
        public TQCurve(string label, double[] x, double[] y, Color color, SymbolType symbolType)
            : base(label, new PointPairList(x,y), color, symbolType)
        {
            this.Symbol.Size = 0;
        }
        public override void Draw(Graphics g, GraphPane pane, int pos, float scaleFactor)
        {
            if (IsVisible)
            {
                this.Line.Draw(g, pane, this, scaleFactor);

                // Symbols appear only if a caller later sets Symbol.Size above zero; otherwise
                // only the line is drawn.
                if (this.Symbol.Size > 0)
                {
                    this.Symbol.Draw(g, pane, this, scaleFactor, false);
                }
            }

        }
        
    }
}
