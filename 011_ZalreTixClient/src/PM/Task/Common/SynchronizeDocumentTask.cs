/*
 * Builds a multi-step check-in task over a set of documents. Each document becomes one Item input
 * parameter named DOCUMENT, and the task runs its before and working callbacks once per parameter.
 * The before callback sets the progress text, and the working callback checks the document in.
 * Both lambdas capture the label and the check-in message given to CreateTask.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Com.EltaNex.Common.Localization;
using ZalreTix.Remote;
using ZalreTix.Remote.Dto;
using ZalreTix.Remote.Server;

namespace ZalreTix.Client.PM.Task.Common
{
    static class SynchronizeDocumentTask
    {
        public static IBaseTask CreateTask(IEnumerable<XDocument> documents, string checkInMessage)
        {
            // The label is fetched once and shared by every step. For a document named Spec.docx,
            // the progress text becomes the label, a colon and Spec.docx.
            string text = LocalizedString.Get("Button.CheckinSelected");
            MultiStepTask multitask = new MultiStepTask(true)
                                          {
                                              Name = "CHECK IN",
                                              OpeningText = text,
                                              BeforeWorkingMethod = (args) =>
                                                  {
                                                      XDocument doc =
                                                          args.Parameter.Value as XDocument;
                                                      // A value that is not an XDocument gets the bare
                                                      // label followed by a colon. The working callback
                                                      // skips such a value, so nothing is checked in for
                                                      // it.
                                                      if (doc != null)
                                                          args.SetProperty(
                                                              TaskArgs.Text,
                                                              String.Format(
                                                                  "{0}: {1}", text, doc.Name));
                                                      else
                                                          args.SetProperty(TaskArgs.Text, text + ":");
                                                  },
                                              WorkingMethod = (args) =>
                                                  {
                                                      XDocument doc =
                                                          args.Parameter.Value as XDocument;
                                                      if (doc != null)
                                                          DocumentOpener.CheckIn(
                                                              doc, false, checkInMessage);
                                                  }
                                          };
            // An empty sequence adds no parameters, so InputParameters stays empty.
            foreach (var doc in documents)
                multitask.InputParameters.Add(
                    new TaskParameter { ParameterType = TaskParameterType.Item, Value = doc, Name = "DOCUMENT" });

            return multitask;
        }
    }
}
