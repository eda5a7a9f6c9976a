using System;
using System.Drawing;
using System.Windows.Forms;

namespace brirolio.lib.wf.controls
{
    /// <summary>
    /// A TextBoxS with a small button at its right, e.g. to pick a file.
    /// </summary>
    public class TextBoxWithButton : UserControl
    {
        public TextBoxS textBox;
        private Button button;

        public event EventHandler ButtonClick;

        /// <summary>
        /// Raised on every change of the text, so a binding on TextProp writes the value back.
        /// </summary>
        public event EventHandler TextPropChanged;

        public TextBoxWithButton()
        {
            textBox = new TextBoxS();
            textBox.Dock = DockStyle.Fill;
            textBox.TextChanged += (s, e) => { if (TextPropChanged != null) TextPropChanged(this, e); };

            button = new Button();
            button.Dock = DockStyle.Right;
            button.Width = 24;
            button.FlatStyle = FlatStyle.Flat;
            button.Click += (s, e) => { if (ButtonClick != null) ButtonClick(this, e); };

            Controls.Add(textBox);
            Controls.Add(button);
            Height = textBox.Height;
        }

        public string TextProp
        {
            get { return textBox.Text; }
            set { textBox.Text = value; }
        }

        public string ShowText
        {
            get { return textBox.ShowText; }
            set { textBox.ShowText = value; }
        }

        public Image ButtonImage
        {
            get { return button.Image; }
            set { button.Image = value; }
        }
    }
}
