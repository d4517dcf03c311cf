/*
 * Builds an NDepend summary for a build's details view from nodes stored in the build's
 * information tree. LoadData reads three node types into instance fields: the first report node,
 * the names of all critical-rule nodes, and the first report link URL. CreateNodes later renders
 * those fields as one WPF flow-document paragraph, so LoadData must run before it. That paragraph
 * holds an optional report hyperlink, metric lines, proportional colored bars and a list of broken
 * critical rules. The paragraph is returned in a node whose section name matches the section that
 * CreateSections supplies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Build.Controls;
using Microsoft.TeamFoundation.Build.Client;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;

namespace NDependBuildInfoAddin
{
    public class NDependSummaryFactory : IBuildDetailFactory
    {
        /// <summary>
        /// Cleared and refilled on each LoadData, so names never carry over from a previously
        /// loaded build.
        /// </summary>
        List<string> CriticalRules = new List<string>();

        IBuildInformationNode ReportNode;
        string ReportLinkUrl;

        public void LoadData(IBuildDetail build)
        {
            // Only the first report node is used, and it stays null when the build has none, which
            // makes CreateNodes skip all metrics and bars.
            List<IBuildInformationNode> nodes = build.Information.GetNodesByType("NDependReportInfo", true);
            ReportNode=nodes.FirstOrDefault();

            CriticalRules.Clear();
            List<IBuildInformationNode> criticalRuleNodes = build.Information.GetNodesByType("NDependCriticalRuleInfo", true);
            foreach (var criticalRuleNode in criticalRuleNodes)
            {
                string name = getNodeField(criticalRuleNode, "Name");
                // Critical-rule nodes without a Name field are skipped.
                if (name!=null) CriticalRules.Add(name);
            }

            List<IBuildInformationNode> reportLinks = build.Information.GetNodesByType("NDependReportLink", true);
            // FirstOrDefault gives null when there are no link nodes, and getNodeField passes that
            // through as a null URL, which hides the link.
            ReportLinkUrl=getNodeField(reportLinks.FirstOrDefault(), "Url"); 
        }

        /// <summary>
        /// Returns null when the node is null or lacks the field, since TryGetValue leaves the out
        /// value at its default on a miss.
        /// </summary>
        static string getNodeField(IBuildInformationNode node,string fieldName)
        {
            string result=null;
            if (node!=null)
            {
                node.Fields.TryGetValue(fieldName, out result);    
            }
            return result;
        }

        public IBuildDetailSection[] CreateSections(IBuildDetailView view)
        {
            return new IBuildDetailSection[] { new NDependSummarySection() };
        }

        public IBuildDetailNode[] CreateNodes(IBuildDetailView view)
        {
            Paragraph paragraph = new Paragraph();

            if (ReportLinkUrl!=null)
            {
                paragraph.Inlines.Add(new Run("View the "));
                var hyperlink = new Hyperlink(new Run("NDepend HTML report"));
                // The URL rides in Tag so the click handler can read it back from the sender.
                hyperlink.Tag = ReportLinkUrl;
                hyperlink.Click += new System.Windows.RoutedEventHandler(hyperlink_Click);
                paragraph.Inlines.Add(hyperlink);
                paragraph.Inlines.Add(new LineBreak());
                paragraph.Inlines.Add(new LineBreak());
            }

            if (ReportNode!=null)
            {
                displayMetric(paragraph, "Nb source files", "NbSourceFiles");
                displayMetric(paragraph, "Nb lines of code", "NbLinesOfCode");
                displayMetric(paragraph, "Nb lines of comment", "NbLinesOfComment");
                displayMetric(paragraph, "Nb IL instructions", "NILInstruction");
                paragraph.Inlines.Add(new LineBreak());
            
                // TryParse yields 0 for a missing or unparsable field, so a missing total skips
                // the bar block.
                int NbCqlQueries, NbCqlQueriesWarnings, NbCqlQueriesErrors, NbCriticalRules;
                int.TryParse(getNodeField(ReportNode, "NbCqlQueries"), out NbCqlQueries);
                int.TryParse(getNodeField(ReportNode, "NbCqlQueriesWarnings"), out NbCqlQueriesWarnings);
                int.TryParse(getNodeField(ReportNode, "NbCqlQueriesErrors"), out NbCqlQueriesErrors);
                int.TryParse(getNodeField(ReportNode, "NbCriticalRules"), out NbCriticalRules);

                if (NbCqlQueries>0)
                {
                    // Criticals are counted inside warnings, so they are subtracted here to avoid
                    // drawing them twice. For example, 200 queries, 30 warnings, 10 errors and 5
                    // criticals give 12.5, 5, 2.5 and 80 percent.
                    double rWarning = 100d * (NbCqlQueriesWarnings - NbCriticalRules) / NbCqlQueries;
                    double rError = 100d * NbCqlQueriesErrors / NbCqlQueries;
                    double rCritical = 100d * NbCriticalRules / NbCqlQueries;
                    double rSuccess = 100d - rWarning - rError - rCritical;

                    paragraph.Inlines.Add(new Run(string.Format("CQL Rules: Successful {0} + Warnings {1} (including {2} Criticals) + Errors {3} = Total {4}", NbCqlQueries - NbCqlQueriesWarnings - NbCqlQueriesErrors, NbCqlQueriesWarnings, NbCriticalRules, NbCqlQueriesErrors, NbCqlQueries)));
                
                    paragraph.Inlines.Add(new LineBreak());
                    // Three pixels per percent makes the full bar 300 wide, so the example draws
                    // 240, 37.5, 15 and 7.5.
                    paragraph.Inlines.Add(new Rectangle() { Width = rSuccess * 3, SnapsToDevicePixels = true, Height = 12, Stroke = Brushes.Black, StrokeThickness = 1, Fill = Brushes.Green });
                    paragraph.Inlines.Add(new Rectangle() { Width = rWarning * 3, SnapsToDevicePixels = true, Height = 12, Stroke = Brushes.Black, StrokeThickness = 1, Fill = Brushes.Yellow });
                    paragraph.Inlines.Add(new Rectangle() { Width = rError * 3, SnapsToDevicePixels = true, Height = 12, Stroke = Brushes.Black, StrokeThickness = 1, Fill = Brushes.Orange });
                    paragraph.Inlines.Add(new Rectangle() { Width = rCritical * 3, SnapsToDevicePixels = true, Height = 12, Stroke = Brushes.Black, StrokeThickness = 1, Fill = Brushes.Red  });
                    
                    paragraph.Inlines.Add(new LineBreak());
                    paragraph.Inlines.Add(new LineBreak());
                }

                decimal PercentageComment;
                decimal.TryParse(getNodeField(ReportNode, "PercentageComment"), out PercentageComment);
                // Zero or an unparsable value omits the comment bar entirely.
                if (PercentageComment>0)
                {
                    paragraph.Inlines.Add(new Run("Comments coverage (percentage): "));
                    paragraph.Inlines.Add(new LineBreak());

                    paragraph.Inlines.Add(new Rectangle() { Width = Convert.ToDouble(PercentageComment) * 3, SnapsToDevicePixels = true, Height = 12, Stroke = Brushes.Black, StrokeThickness = 1, Fill =Brushes.Green });
                    // The red part is the complement of the green, so together they span 300
                    // pixels; 25 percent gives 75 green and 225 red.
                    paragraph.Inlines.Add(new Rectangle() { Width = 300-3*Convert.ToDouble(PercentageComment), SnapsToDevicePixels = true, Height = 12, Stroke = Brushes.Black, StrokeThickness = 1, Fill = Brushes.Red });

                    paragraph.Inlines.Add(new LineBreak());
                    paragraph.Inlines.Add(new LineBreak());
                }

            }

            // This list does not depend on the report node, so it can appear even when no metrics
            // are shown.
            if (CriticalRules.Count>0)
            {
                paragraph.Inlines.Add(new Bold(new Run("Broken critial rules:")));
                foreach (var criticalRule in CriticalRules)
                {
                    paragraph.Inlines.Add(new LineBreak());
                    paragraph.Inlines.Add(new Run("\t"+criticalRule));
                }

            }
            
            return new IBuildDetailNode[] { 
                                            new NDependSummaryNode()
                                            {
                                                // This is the same string as
                                                // NDependSummarySection.Name, which ties this node
                                                // to that section.
                                                SectionName="NDependSummary",
                                                Content=paragraph
                                            }
                                           };
        }

        private void displayMetric(Paragraph p,string metricText,string name)
        {
            // A metric whose field is absent produces no line at all, not an empty value.
            string metricValue = getNodeField(ReportNode, name);
            if (metricValue!=null)
            {
                p.Inlines.Add(new Run(metricText+": "));
                p.Inlines.Add(new Bold(new Run(metricValue)));
                p.Inlines.Add(new LineBreak());
            }
        }

        public string Name
        {
            get { return "NDependSummaryFactory"; }
        }

        void hyperlink_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink != null)
            {
                var url = hyperlink.Tag as string;
                Uri uri;
                // Only absolute http, https and file URIs are launched, and anything else is
                // silently ignored.
                if (url != null
                    && Uri.TryCreate(url, UriKind.Absolute, out uri)
                    && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeFile))
                {
                    // Hands the normalized absolute URI to explorer, which opens it with the
                    // system's handler.
                    System.Diagnostics.Process.Start("explorer", uri.AbsoluteUri);
                }
            }
        }

    }
}
