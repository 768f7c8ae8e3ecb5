/*
 * Wraps a request to synchronize a set of documents in one SimpleTask, which forwards the ids to
 * DocumentService when it runs.
 */
namespace ZalreTix.Client.PM.Task.Common
{
    using Com.EltaNex.Common.Localization;
    using System;
    using System.Collections.Generic;

    internal static class AskForSynchronizationTask
    {
        public static IBaseTask CreateTask(List<Guid> guids)
        {
            // Null or empty input gives no task, so callers must handle a null result.
            if (guids == null || guids.Count == 0) 
                return null;

            return new SimpleTask()
            {
                Name = "Ask for synchronization task",
                OpeningText = LocalizedString.Get("Menu.ForceSynchro.File"),
                WorkingMethod = delegate(TaskParameterArgs args)
                                    {
                                        PMZalreTix.Root.DocumentService.AskForSynchronizationFor(guids);
                                    }
            };
        }
    }
}
