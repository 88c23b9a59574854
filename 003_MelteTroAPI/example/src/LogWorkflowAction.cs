/*
 * The example app's workflow action, declared under WorkflowActions in web.config. The main site
 * fires it through the callback channel outside any page request, so it only appends its
 * arguments to App_Data/workflow.txt, which Info.aspx?job=workflow shows.
 */
using System;
using System.IO;
using MelteTro.API;

namespace ExampleApp
{
    public class LogWorkflowAction : IWorkflowAction
    {
        internal static string FilePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data", "workflow.txt"); }
        }

        private static readonly object _lock = new object();

        public void FireAction(int intranetEntityID, int currentStateID, int intranetActorID, string workflowName, string stateName, int eventTypeID)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                File.AppendAllText(FilePath, string.Join("|", intranetEntityID, currentStateID, intranetActorID, workflowName, stateName, eventTypeID) + "\n");
            }
        }
    }
}
