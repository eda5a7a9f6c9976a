/*
 * Two small data holders for label controls: LabBut pairs a name with display text, and
 * LabelsEventArgs carries a button name and optionally a new label name as event data. Fields a
 * constructor does not set stay null.
 */
using System;

namespace brirolio.lib.wf.controls
{
    public class LabBut
    {
        public string name;
        public string text;

        public LabBut(string _name, string _text)
        {
            name = _name;
            text = _text;
        }
    }

    public class LabelsEventArgs : EventArgs
    {
        public string button_name;
        public string new_label_name;

        public LabelsEventArgs()
        { }
        public LabelsEventArgs(string _button_name)
        {
            button_name = _button_name;
        }
        public LabelsEventArgs(string _button_name, string _new_label_name)
        {
            button_name = _button_name;
            new_label_name = _new_label_name;
        }
    }
}
