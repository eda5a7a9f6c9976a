/*
 * A text box that shows grey hint text while it is empty. The hint is written into the underlying
 * Text; Enter clears it and turns the text black, and Leave puts it back when the box is left
 * empty.
 */
using System.Drawing;
using System.Windows.Forms;

namespace brirolio.lib.wf.controls
{
    public class TextBoxS : TextBox
    {
        private string showText;
        /// <summary>
        /// Created in the constructor; the ShowText setter uses it to show the hint as a tooltip.
        /// </summary>
        public ToolTip tt;

        public string ShowText
        {
            get { return showText; }
            set
            {
                showText = value;

                // The hint is only inserted, and the colour turned grey, when the box is empty, so
                // real text already present keeps its colour.
                if (base.Text.Length == 0)
                {
                    base.Text = value;
                    ForeColor = Color.Gray;
                }

                tt.SetToolTip(this, value);
            }
        }

        public TextBoxS()
        {
            Leave += OnLeave;
            Enter += OnEnter;
            tt = new ToolTip();
        }

        private void OnLeave(object sender, System.EventArgs e)
        {
            if (base.Text.Equals(""))
            {
                base.Text = ShowText;
                ForeColor = Color.Gray;
            }
        }

        /// <summary>
        /// The hint is detected by comparing text, so typed content that exactly equals the hint is
        /// also treated as empty.
        /// </summary>
        public bool TextIsEmpty()
        {
            return base.Text.Equals(ShowText);
        }

        private void OnEnter(object sender, System.EventArgs e)
        {
            if (TextIsEmpty())
            {
                base.Text = "";
                ForeColor = Color.Black;
            }
        }

        /// <summary>
        /// Hides the base property: reading it gives "" while the hint shows, and setting null or
        /// empty shows the hint. Code holding a plain TextBox reference bypasses this and sees the
        /// hint text.
        /// </summary>
        public new string Text
        {
            get
            {
                if (TextIsEmpty())
                {
                    return "";
                }
                return base.Text;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    base.Text = value;
                    ForeColor = Color.Black;
                }
                else
                {
                    base.Text = ShowText;
                    ForeColor = Color.Gray;
                }
            }
        }
    }
}
