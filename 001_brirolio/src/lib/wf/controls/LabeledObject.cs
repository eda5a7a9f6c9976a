using System.Collections.Generic;

namespace brirolio.lib.wf.controls
{
    /// <summary>
    /// An object with its labels, as fed to ChooseLabelsControl. Obj is what markObjectByLabel
    /// gets back on Apply.
    /// </summary>
    public class LabeledObject
    {
        public object Obj;
        public List<string> Labels;

        public LabeledObject(object _obj, IEnumerable<string> _labels)
        {
            Obj = _obj;
            Labels = new List<string>(_labels);
        }
    }
}
