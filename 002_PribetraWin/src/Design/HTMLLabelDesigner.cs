using System.Windows.Forms.Design;

namespace Pribetra.Win.Design
{
    /// <summary>
    /// Design-time behaviour of HTMLLabel: a label that sizes itself offers no resize handles,
    /// and one with AutoHeight can only be made wider or narrower.
    /// </summary>
    public class HTMLLabelDesigner : ControlDesigner
    {
        public HTMLLabelDesigner()
        {
        }

        public override SelectionRules SelectionRules
        {
            get
            {
                SelectionRules rules = base.SelectionRules;
                HTMLLabel label = this.Control as HTMLLabel;
                if (label != null)
                {
                    if (label.AutoSize)
                    {
                        rules &= ~SelectionRules.AllSizeable;
                    }
                    else if (label.AutoHeight)
                    {
                        rules &= ~(SelectionRules.TopSizeable | SelectionRules.BottomSizeable);
                    }
                }
                return rules;
            }
        }
    }
}
