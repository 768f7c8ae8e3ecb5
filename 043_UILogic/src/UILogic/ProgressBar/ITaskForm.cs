/*
 * Contract for the form behind a task bar: it builds its entry list, advances with step values,
 * closes, and carries an optional transition.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace UILogic.ProgressBar
{
    public interface ITaskForm
    {
        int MaxItemCount { get; set; }
        Form Form { get; }
        bool InsideClose { get; }
        ITaskTransition Transition { get; set; }

        void CreateEntries(IList<string> entries);
        void NextStep(params string[] values);
        void CloseTaskForm();
    }
}
