/*
 * Runs the full demo build, loads the add-in through Program.ShowInVisualStudio, then checks both
 * the printed register, section and unregister trace and the factory's private state, read by
 * reflection.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.VisualStudio.TeamFoundation.Build;
using NDependBuildInfoAddin;
using NDependExample;
using Xunit;

namespace NDepend.Tests
{
    public class NDependBuildInfoAddinTests
    {
        [Fact]
        public void AddInRegistersAFactoryThatLoadsTheBuildAndUnregistersItAtShutdown()
        {
            string work;
            BuildDetail build = NDependActivitiesTests.RunBuild(NDependActivitiesTests.Demo,
                Path.Combine(NDependActivitiesTests.Root, "stubs", "NDepend.Console"), true, out work);
            var output = new StringWriter();

            TeamFoundationBuildService service = Program.ShowInVisualStudio(build, output);

            // The last empty element comes from the newline after the final line written.
            Assert.Equal(new[] { "Registered: NDependSummaryFactory", "Section: NDependSummary, header \"NDepend Summary\", priority 150",
                "Unregistered: NDependSummaryFactory", "" }, output.ToString().Split('\n'));
            Assert.Empty(service.Factories);
            var factory = Assert.IsType<NDependSummaryFactory>(Assert.Single(service.Unregistered));
            Assert.Equal(new[] { "Methods too complex - critical", "Avoid namespaces mutually dependent" }, Field<List<string>>(factory, "CriticalRules"));
            Assert.Equal(Path.Combine(work, "drop", "Demo-NDepend", "NDependReport.html"), Field<string>(factory, "ReportLinkUrl"));
            Assert.Equal("5120", Field<IBuildInformationNode>(factory, "ReportNode").Fields["NbLinesOfCode"]);
        }

        /// <summary>
        /// Reads a private instance field by name; if that field is renamed, GetField returns null
        /// and this call throws.
        /// </summary>
        private static T Field<T>(NDependSummaryFactory factory, string name)
        {
            return (T)typeof(NDependSummaryFactory).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(factory);
        }
    }
}
