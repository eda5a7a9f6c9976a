/*
 * Borderless, self-sizing window that lists labels as three-state check boxes under a search box,
 * followed by buttons whose set is requested through getButtons on every redraw. drawList rebuilds
 * everything after the search box from the items it is given. Typing in the search box asks the
 * parent ChooseLabelsControl for matching items and redraws. Check changes and button clicks are
 * passed on through events, and any close, including the one on losing activation, raises
 * OnDropDownClose. SetParentControl must come before any search text change, because the search
 * handler casts parentControl.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace brirolio.lib.wf.controls
{
    /// <summary>
    /// Borderless window shown under a ChooseLabelsControl: a search box, one three-state check
    /// box per visible label and the buttons the control offers. It closes when it loses focus.
    /// </summary>
    public class ChooseLabelsDropDown : Form
    {
        public TextBox tbSearch;
        private FlowLayoutPanel panel;
        /// <summary>
        /// Tracks the FlatButtons currently shown, so drawButtons can dispose just them when the
        /// set is requested again.
        /// </summary>
        private List<Button> buttons = new List<Button>();
        private Control parentControl;

        public delegate LabBut[] GetButtons();
        public event GetButtons getButtons;

        public event EventHandler<EventArgs> OnDropDownClose;
        public event EventHandler<EventArgs> OnCheckStateChanged;
        public event EventHandler<EventArgs> OnButtonClick;

        public ChooseLabelsDropDown()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;

            panel = new FlowLayoutPanel();
            panel.FlowDirection = FlowDirection.TopDown;
            panel.WrapContents = false;
            panel.AutoSize = true;
            panel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            panel.BorderStyle = BorderStyle.FixedSingle;

            tbSearch = new TextBox();
            tbSearch.TextChanged += tbSearch_TextChanged;
            panel.Controls.Add(tbSearch);
            Controls.Add(panel);

            // Losing activation to any other window closes the drop-down, which in turn raises
            // OnDropDownClose.
            Deactivate += (s, e) => { Close(); };
            FormClosed += (s, e) => { if (OnDropDownClose != null) OnDropDownClose(this, e); };
        }

        public void SetParentControl(Control c)
        {
            parentControl = c;
            // The owner is the control's form. The position is the control's bottom-left corner in
            // screen coordinates, so the window opens directly below it.
            Owner = c.FindForm();
            Location = c.PointToScreen(new Point(0, c.Height));
            tbSearch.Width = c.Width;
        }

        public void drawList(List<ChooseLabelsItem> list)
        {
            panel.SuspendLayout();
            // Everything after the search box is rebuilt.
            while (panel.Controls.Count > 1)
            {
                // Disposing a control removes it from the panel, so index 1 moves to the next
                // control on each pass until only tbSearch is left.
                panel.Controls[1].Dispose();
            }
            // These buttons were disposed along with the other controls above, so the list is
            // emptied before drawButtons runs.
            buttons.Clear();
            // Items with Visible false get no check box but stay in the list the caller holds.
            foreach (ChooseLabelsItem item in list.Where(i => i.Visible))
            {
                CheckBox cb = new CheckBox();
                cb.ThreeState = true;
                cb.Text = item.Label;
                cb.CheckState = item.CheckStatus;
                cb.Width = tbSearch.Width;
                cb.CheckStateChanged += checkBox_CheckStateChanged;
                panel.Controls.Add(cb);
            }
            drawButtons();
            panel.ResumeLayout();
        }

        private void drawButtons()
        {
            foreach (Button b in buttons)
            {
                b.Dispose();
            }
            buttons.Clear();
            if (getButtons == null)
            {
                return;
            }
            // Asked afresh on every draw, so the buttons can differ after each check change.
            foreach (LabBut lb in getButtons())
            {
                FlatButton b = new FlatButton();
                b.Text = lb.text;
                b.Tag = lb.name;
                b.Width = tbSearch.Width;
                // The FlatButton is passed as sender, and its Tag holds the LabBut name, so a
                // handler can tell which button was clicked.
                b.Click += (s, e) => { if (OnButtonClick != null) OnButtonClick(s, e); };
                buttons.Add(b);
                panel.Controls.Add(b);
            }
        }

        private void checkBox_CheckStateChanged(object sender, EventArgs e)
        {
            if (OnCheckStateChanged != null)
            {
                OnCheckStateChanged(sender, e);
            }
            // The offered buttons depend on the check states, e.g. Apply after a change.
            drawButtons();
        }

        private void tbSearch_TextChanged(object sender, EventArgs e)
        {
            // The search result replaces the shown list entirely; an empty search text gets
            // whatever searchItems returns for "".
            drawList(((ChooseLabelsControl)parentControl).searchItems(tbSearch.Text).ToList());
        }
    }
}
