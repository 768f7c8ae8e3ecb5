/*
 * Keeps at most one progress form per ProgressFormType in a static dictionary and routes start,
 * step and close requests to it. CreateForm must run first; PerformStep reports false while no
 * live form exists for the type, so callers can stop stepping. A form's State goes from Idle to
 * Running in CreateForm, and to Closed either through Close or through its Closed event. A Closed
 * entry stays in the dictionary until CreateForm, directly or through InitForm, replaces it with a
 * fresh form.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using SEInterfaces;
using Com.EltaNex.Common.ToolBox;
using Com.EltaNex.Common.Localization;
using Com.EltaNex.UI;
using Com.EltaNex.Common.CalneDex;

namespace UILogic.SEProgressBar
{
    public static class SEProgressFormManager
    {
        private static Control owner;

        /// <summary>
        /// When set, supplies the form instances in place of the default constructor.
        /// </summary>
        public static CreateProgressFormCallBack createFormCallBack;

        static Dictionary<ProgressFormType, SEProgressForm> dict =
            new Dictionary<ProgressFormType, SEProgressForm>();

        private static SEProgressForm CreateProgressForm()
        {
            if (createFormCallBack != null)
                return createFormCallBack() as SEProgressForm;
            return new SEProgressForm();
        }

        public static Control Owner { get => owner; set => owner = value; }

        public static bool PerformStep(ProgressFormType formType, IFSObject fsObject)
        {
            bool b = true;
            if (!dict.ContainsKey(formType))
                b = false;
            else
            {
                SEProgressForm pf = dict[formType];
                if (pf.State == ProgressFormStateType.Closed)
                    b = false;
                else
                {
                    pf.PerformStep(fsObject);
                    b = true;
                }                    
            }
            return b;
        }

        //------------------------------------------------------------
        /// <summary> if state is closed then not performed </summary>
        public static void InitForm(ProgressFormType formType, int itemsCount)
        {
            SEProgressForm pf = null;

            if (dict.ContainsKey(formType))
            {
                pf = dict[formType];
                if (pf.State == ProgressFormStateType.Closed)
                {
                    // A closed form is replaced by a fresh one started with a maximum of 0; a type
                    // with no entry at all is left alone.
                    CreateForm(formType, 0);
                }
                else
                {
                    pf.InitProgress(itemsCount);
                }
            }
        }
        //------------------------------------------------------------
        public static void CreateForm(ProgressFormType formType, int n)
        {
            SEProgressForm pf = null;
            if (!dict.ContainsKey(formType))
            {
                pf = CreateProgressForm();
                // The handler marks the form Closed when its window closes, e.g. through its Close
                // button, so later calls treat it as finished.
                pf.Closed += new EventHandler(pf_Closed);
                dict.Add(formType, pf);
            }
            else
                pf = dict[formType];
            if (pf.State == ProgressFormStateType.Closed)
            {
                pf = CreateProgressForm();
                pf.Closed += new EventHandler(pf_Closed);
                dict[formType] = pf;
            }
            // Only a fresh Idle form starts; calling CreateForm while the form is Running shows a
            // message and leaves its maximum unchanged.
            if (pf.State == ProgressFormStateType.Idle)
            {
                pf.State = ProgressFormStateType.Running;
                pf.InitProgress(n);
            }
            else
            {
                MessageBox.Show("Invalid state");
            }
        }

        private static void pf_Closed(object sender, EventArgs e)
        {
            SEProgressForm form = sender as SEProgressForm;
            if (form != null)
                form.State = ProgressFormStateType.Closed;
        }
        public static void Close(ProgressFormType type)
        {
            if (dict.ContainsKey(type))
            {
                SEProgressForm pf = dict[type];
                // State is set before closing so PerformStep rejects further steps at once; the
                // close itself is marshalled onto the form's thread when needed.
                pf.State = ProgressFormStateType.Closed;
                if (pf.InvokeRequired) pf.Invoke(new MethodInvoker(() => pf.Close()));
                else pf.Close();
            }
        }
    }
}
