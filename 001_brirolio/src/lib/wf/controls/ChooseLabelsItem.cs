/*
 * Holds one label entry for a Windows Forms selection list: its text, its current check state, the
 * check state it started with, and a visibility flag. Each constructor gives the current and
 * initial states the same value, Unchecked unless one is passed in.
 */
using System.Windows.Forms;

namespace brirolio.lib.wf.controls
{
    public class ChooseLabelsItem
    {
        public string Label { get; private set; }
        public CheckState CheckStatus { get; set; }
                
        public CheckState initCheckStatus { get; set; }

        public bool Visible { get; set; }

        public ChooseLabelsItem()
        {
            Label = "";
            CheckStatus = initCheckStatus = CheckState.Unchecked;
        }

        public ChooseLabelsItem(string _label)
        {
            Label = _label;
            CheckStatus = initCheckStatus = CheckState.Unchecked;
        }

        public ChooseLabelsItem(string _label, CheckState _check_state)
        {
            Label = _label;
            initCheckStatus = CheckStatus = _check_state;
        }
    }
}
