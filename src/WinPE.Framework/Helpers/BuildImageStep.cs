/*
 * Pairs a readable step description with a deferred action that returns the step's command result
 * when invoked.
 */
using System;

namespace WinPE.Framework.Helpers
{
    public class BuildImageStep
    {
        public string Description { get; set; }
        public Func<CmdResult> Action { get; set; }

        public BuildImageStep(string description, Func<CmdResult> action)
        {
            Description = description;
            Action = action;
        }
    }
}
