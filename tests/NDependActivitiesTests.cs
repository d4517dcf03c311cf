/*
 * Drives NDependActivity, through Program.RunBuild, and NDependDataLog, through a bare
 * WorkflowInvoker, with a BuildDetail as the workflow extension, then checks the records the build
 * tracked by node type and field. RunBuild maps $/Demo to the chosen solution folder and puts the
 * binaries and drop folders under a fresh temporary folder, handed back through work, so expected
 * paths can be built from it. The reader test switches the thread's culture to French to show that
 * metrics are parsed the same in any culture.
 */
using System;
using System.Activities;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Build.Client;
using NDependActivities;
using NDependExample;
using Xunit;

namespace NDepend.Tests
{
    public class NDependActivitiesTests
    {
        /// <summary>
        /// Climbs four folders up from the test's base directory; the Demo solution and the stubs'
        /// NDepend.Console are both found from there.
        /// </summary>
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        internal static readonly string Demo = Path.Combine(Root, "example", "Demo");
        private static readonly string ConsolePath = Path.Combine(Root, "stubs", "NDepend.Console");

        internal static BuildDetail RunBuild(string solutionFolder, string ndependConsolePath, bool logNDependDataIntoTfs, out string work)
        {
            // A new GUID folder for each run keeps report and drop paths apart between tests;
            // nothing here creates it.
            work = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            return Program.RunBuild("$/Demo/Demo.sln", "$/Demo=" + solutionFolder, ndependConsolePath,
                Path.Combine(work, "bin"), Path.Combine(work, "drop"), logNDependDataIntoTfs);
        }

        /// <summary>
        /// Gives one field from each node of the type, in tracking order; for example,
        /// "BuildWarning" and "Message" give each warning's text. A node without that field makes
        /// the dictionary indexer throw.
        /// </summary>
        internal static string[] Fields(IBuildDetail build, string type, string field)
        {
            return build.Information.GetNodesByType(type, true).Select(node => node.Fields[field]).ToArray();
        }

        [Fact]
        public void RunsNDependOnTheSolutionsProjectAndLogsItsReport()
        {
            string work;
            BuildDetail build = RunBuild(Demo, ConsolePath, true, out work);

            string[] rules = { "Methods too complex - critical", "Avoid namespaces mutually dependent" };
            string[] messages = Fields(build, "BuildMessage", "Message");
            // Only the first two messages are checked here, the analysis line and the report
            // folder under bin; the rest are checked with Skip(2) further down.
            Assert.Equal(new[] { "Analysing " + Path.Combine(Demo, "Demo.ndproj"), "Report written to " + Path.Combine(work, "bin", "Demo-NDepend") },
                messages.Take(2));
            Assert.Equal(rules.Select(rule => "Critical rule broken: " + rule), Fields(build, "BuildWarning", "Message"));
            Assert.Equal(new[] { "Some NDepend critical rules are unsatisfied in project Demo. Please look at the NDepend report for more details." },
                Fields(build, "BuildError", "Message"));
            Assert.Equal(new[] { "5120" }, Fields(build, "NDependReportInfo", "NbLinesOfCode"));
            Assert.Equal(rules, Fields(build, "NDependCriticalRuleInfo", "Name"));
            Assert.Equal(rules.Concat(new[] { "Report file successfully processed" }), messages.Skip(2));
            // The link points into the drop folder, not the bin folder where the report was
            // written.
            Assert.Equal(new[] { Path.Combine(work, "drop", "Demo-NDepend", "NDependReport.html") }, Fields(build, "NDependReportLink", "Url"));
        }

        [Fact]
        public void PassingRulesAreReportedAndLoggingCanBeSkipped()
        {
            string solutionFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(solutionFolder);
            File.Copy(Path.Combine(Demo, "Demo.ndproj"), Path.Combine(solutionFolder, "Demo.ndproj"));
            XDocument report = XDocument.Load(Path.Combine(Demo, "NDependMain.xml"));
            // Removing every RuleCritical element leaves a report with no broken critical rule, so
            // the run takes the passing path.
            report.Descendants("RuleCritical").Remove();
            report.Save(Path.Combine(solutionFolder, "NDependMain.xml"));

            string work;
            BuildDetail build = RunBuild(solutionFolder, ConsolePath, false, out work);

            // With logging off, no report, rule or link node is tracked, so every node is a
            // BuildMessage.
            Assert.Equal(new[] { "NDepend rules successfully passed.", "Skipped logging NDepend data into Tfs" },
                Fields(build, "BuildMessage", "Message").Skip(2));
            Assert.All(build.Nodes, node => Assert.Equal("BuildMessage", node.Type));
        }

        [Fact]
        public void MissingProjectFileIsAnErrorAndNDependIsNotRun()
        {
            string work;
            // The temp folder has no Demo.ndproj, and the console path does not exist, so starting
            // it would throw; a single error node shows the project check ends the run first.
            BuildDetail build = RunBuild(Path.GetTempPath(), "/no/NDepend.Console", true, out work);

            IBuildInformationNode node = Assert.Single(build.Nodes);
            Assert.Equal("BuildError", node.Type);
            Assert.Equal("NDepend project file " + Path.Combine(Path.GetTempPath(), "Demo.ndproj") + " not found.", node.Fields["Message"]);
        }

        [Fact]
        public void DataLogWarnsOfNoReportAndFailsOnAMissingOne()
        {
            string missing = Path.Combine(Path.GetTempPath(), "missing", "NDependMain.xml");
            // An empty path gives a warning and a path in a folder that does not exist gives an
            // error, each as the only node.
            foreach (string reportPath in new[] { "", missing })
            {
                var build = new BuildDetail("drop");
                var invoker = new WorkflowInvoker(new NDependDataLog { ReportPath = reportPath, ReportLink = "link" });
                invoker.Extensions.Add(build);
                invoker.Invoke();

                IBuildInformationNode node = Assert.Single(build.Nodes);
                Assert.Equal(reportPath == "" ? "BuildWarning" : "BuildError", node.Type);
                Assert.Equal(reportPath == "" ? "No NDepend report specified." : "NDepend report file " + missing + " not found",
                    node.Fields["Message"]);
            }
        }

        [Fact]
        public void ReaderReadsEveryMetricInTheInvariantCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // French uses a comma as the decimal separator, so a value such as 26.33 would not
            // parse the same way under the current culture; the finally block restores the
            // thread's culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                NDependReportContainer report = new NDependReportReader(Path.Combine(Demo, "NDependMain.xml")).GetReportInfo();

                NDependReportInfo info = report.ReportInfo;
                // The values are compared as boxed objects, so their types must match as well:
                // 30544L has to be a long and the percentages decimals, or Equal fails.
                Assert.Equal(new object[] { 42, 5120, 1830, 26.33m, 57, 49, 30544L, 9, 61.4m, 48.2m, 72.5m },
                    new object[] { info.NbSourceFiles, info.NbLinesOfCode, info.NbLinesOfComment, info.PercentageComment, info.NType,
                        info.NClass, info.NILInstruction, info.NNamespaces, info.PercentPublicType, info.PercentPublicMethod, info.PercentCodeCoverage });
                Assert.Equal(new[] { 120, 15, 2, 2 }, new[] { info.NbCqlQueries, info.NbCqlQueriesWarnings, info.NbCqlQueriesErrors, info.NbCriticalRules });
                Assert.Equal(new[] { "Methods too complex - critical", "Avoid namespaces mutually dependent" },
                    report.CriticalRules.Select(rule => rule.Name));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
