/*
 * Contract for a start/stop effect on a control, positioned by ContentAlignment, carrying a Tag
 * and a property bag.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace UILogic.ProgressBar
{
    public interface ITaskTransition
    {
        ContentAlignment Alignment { get; set; }
        Control Control { get; }

        void Start();
        void Stop();

        object Tag { get; set; }
        Dictionary<string, object> Properties { get; }
    }
}
