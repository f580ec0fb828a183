/*
 * Shows error messages as rows in an owner-drawn list box, each with a fixed red error icon in a
 * 20-pixel left margin and word-wrapped text beside it. Items are ListViewItem objects whose Text
 * is measured and drawn. AddItem can be called from worker threads because it forwards the call to
 * the UI thread.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using ZalnoLor.Configuration;

namespace ZalnoLor.AppControls
{
    class ErrorListBox : ListBox
    {
        /// <summary>
        /// Width kept free left of the text for the icon; measuring and drawing both subtract it,
        /// so wrapped row heights match the drawn text.
        /// </summary>
        private const int _iconWidth = 20;

        public ErrorListBox()
        {
        }

        delegate void AddItemCallback(ListViewItem item);

        /// <summary>
        /// Invoke blocks the calling thread until the item has been added on the UI thread.
        /// </summary>
        public void AddItem(ListViewItem item)
        {
            if (this.InvokeRequired)
            {
                AddItemCallback d = new AddItemCallback(AddItem);
                this.Invoke(d, new object[] { item });
            }
            else
            {
                this.Items.Add(item);
            }
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // For a 300-pixel-wide list the text wraps within 280 pixels, and the measured height
            // plus 10 pixels of padding becomes the row height.
            int w = this.Width - _iconWidth;
            // Sited controls, as in the designer, keep the default sizing and drawing.
            if (this.Site != null)
            {
                return;
            }

            if (e.Index > -1)
            {
                // Every item must be a ListViewItem, or this cast throws.
                string text = ((ListViewItem)this.Items[e.Index]).Text;

                SizeF size = e.Graphics.MeasureString(text, this.Font, w);
                e.ItemHeight = (int)size.Height + 10;
                e.ItemWidth = (int)size.Width;
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            if (this.Site != null)
            {
                return;
            }

            if (e.Index > -1)
            {
                string text = ((ListViewItem)this.Items[e.Index]).Text;
                Rectangle textBounds = e.Bounds;
                textBounds.X += _iconWidth;
                textBounds.Width = this.Width - _iconWidth;

                using (Image icon = ZalnoLor.Configuration.Properties.Resources.Error_Round_Red_16_n_p)
                {
                    // The icon sits 2 pixels from the left edge, aligned with the top of the row.
                    e.Graphics.DrawImage(icon, new Point(2, textBounds.Y));
                }
                // The focused row is painted in highlight colors; all others use window colors.
                if ((e.State & DrawItemState.Focus) == 0)
                {
                    e.Graphics.FillRectangle(SystemBrushes.Window, textBounds);
                    e.Graphics.DrawString(text, this.Font, SystemBrushes.WindowText, textBounds);
                }
                else
                {
                    e.Graphics.FillRectangle(SystemBrushes.Highlight, textBounds);
                    e.Graphics.DrawString(text, this.Font, SystemBrushes.HighlightText, textBounds);
                }
            }

        }
    }
}
