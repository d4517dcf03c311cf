using System.Activities;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Workflow.Activities;
using Microsoft.TeamFoundation.Build.Workflow.Tracking;

namespace NDependActivities
{
    /// <summary>
    /// Activity that is part of the TFS agent service process and record NDepend report info into TFS build information nodes.
    /// </summary>
    [BuildActivity(HostEnvironmentOption.All)]
    public sealed class NDependDataLog : CodeActivity
    {
        public InArgument<string> ReportPath { get; set; }
        public InArgument<string> ReportLink { get; set; }

        /// <summary>
        /// An empty report path only records a warning, and a missing file records an error. In
        /// both cases nothing is tracked. Any load or parse failure from NDependReportReader
        /// propagates and fails the activity.
        /// </summary>
        protected override void Execute(CodeActivityContext context)
        {
            string reportPath = ReportPath.Get(context);
            if (string.IsNullOrEmpty(reportPath))
            {
                context.TrackBuildWarning("No NDepend report specified.");
                return;
            }

            if (!File.Exists(reportPath))
            {
                context.TrackBuildError("NDepend report file " + reportPath + " not found");
                return;
            }

            NDependReportReader reader = new NDependReportReader(reportPath);
            NDependReportContainer report = reader.GetReportInfo();

            context.Track(new BuildInformationRecord<NDependReportInfo>() { Value = report.ReportInfo });
            foreach (NDependCriticalRuleInfo rule in report.CriticalRules)
            {
                // Track message as well as build information, because build information nodes are not well displayed in TFS version 2010
                context.TrackBuildMessage(rule.Name, BuildMessageImportance.Normal);
                // Each rule is tracked both as a build message and as a build information node.
                context.Track(new BuildInformationRecord<NDependCriticalRuleInfo>() { Value = rule });
            }
            // The link node is recorded even when ReportLink yields null.
            context.Track(new BuildInformationRecord<NDependReportLink>() { Value = new NDependReportLink() { Url = ReportLink.Get(context) } });
            context.TrackBuildMessage("Report file successfully processed");
        }
    }
}
