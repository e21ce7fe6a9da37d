/*
 * A bare form whose Width and Height report its client area, not its outer window size.
 */
using System.Windows.Forms;

namespace ticker_app
{
    public class OverrideClientSize : System.Windows.Forms.Form
    {
        // properties
        public int Width
        {
	        get { return ClientSize.Width; }
        }
        public int Height
        {
            get { return ClientSize.Height; }
        }
    }
}
