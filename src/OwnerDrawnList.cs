using System;
using System.Drawing;
using System.Windows.Forms;

namespace ticker_app
{
	/// <summary>
	/// Base of the owner-drawn lists (StockListView, DetailListView): a vertical scroll bar on the
	/// right, a paint buffer, the selected row and the row height. The subclasses paint
	/// DrawCount rows from VScrollBar.Value into offScreen and keep VScrollBar.Maximum at their
	/// item count - 1.
	/// </summary>
	public class OwnerDrawnList : Control
	{
		protected OverrideClientSize myClientSize;
		protected VScrollBar vs;
		protected Bitmap offScreen;
		protected int scrollWidth;
		protected int initialItemCount;
		public int ItemHeight = 28;
		public int SelectedIndex = -1;

		public OwnerDrawnList()
		{
			myClientSize = new OverrideClientSize();
			scrollWidth = SystemInformation.VerticalScrollBarWidth;
			vs = new VScrollBar();
			vs.Minimum = 0;
			vs.Visible = false;
			Controls.Add(vs);
		}

		public VScrollBar VScrollBar
		{
			get { return vs; }
		}

		/// <summary>
		/// Rows to paint from VScrollBar.Value: the rows that fit, never past the last item.
		/// </summary>
		public int DrawCount
		{
			get
			{
				// An empty list leaves Value at -1 (see EnsureVisible): nothing to paint.
				if (vs.Value < 0) {
					return 0;
				}
				return Math.Max(Math.Min(myClientSize.Height / ItemHeight, vs.Maximum + 1 - vs.Value), 0);
			}
		}

		/// <summary>
		/// Scrolls so the row at index is in view.
		/// </summary>
		public void EnsureVisible(int index)
		{
			// An emptied list takes the scroll bar's Minimum down to -1 with its Maximum.
			if (vs.Maximum >= 0 && vs.Minimum != 0) {
				vs.Minimum = 0;
			}
			if (index < 0 || index > vs.Maximum) {
				return;
			}
			int countCanDisplay = Math.Max(myClientSize.Height / ItemHeight, 1);
			if (index < vs.Value) {
				vs.Value = index;
			} else if (index >= vs.Value + countCanDisplay) {
				vs.Value = index - countCanDisplay + 1;
			}
		}

		/// <summary>
		/// Lays out the scroll bar and the buffer for initialItemCount items, as the subclasses'
		/// UpdateVs do for their current count.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			vs.Bounds = new Rectangle(Width - scrollWidth, 0, scrollWidth, Height);
			int countCanDisplay = myClientSize.Height / ItemHeight;
			if (initialItemCount > countCanDisplay) {
				vs.Visible = true;
				vs.LargeChange = countCanDisplay;
				offScreen = new Bitmap(myClientSize.Width - scrollWidth, myClientSize.Height);
			} else {
				vs.Visible = false;
				vs.LargeChange = Math.Max(initialItemCount, 1);
				offScreen = new Bitmap(myClientSize.Width, myClientSize.Height);
			}
			vs.Maximum = initialItemCount - 1;
		}

		/// <summary>
		/// The arrow keys are dialog keys on the desktop; the lists handle them in KeyDown/KeyUp.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch (keyData) {
				case Keys.Up:
				case Keys.Down:
				case Keys.Left:
				case Keys.Right:
					return true;
				default:
					return base.IsInputKey(keyData);
			}
		}
	}
}
