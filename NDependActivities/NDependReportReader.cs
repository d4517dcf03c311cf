/*
 * Loads the report XML once and maps it to an NDependReportContainer on request. GetReportInfo
 * converts attributes of the first ApplicationMetrics element and the first CQLRuleResult element
 * found anywhere in the document. Each RuleCritical element becomes one rule entry named by its
 * FullName attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace NDependActivities
{
    /// <summary>
    /// Read NDepend report XML file
    /// </summary>
    public class NDependReportReader
    {
        /// <summary>
        /// The file is loaded in the constructor, so a missing or malformed file makes construction
        /// fail before GetReportInfo is ever called.
        /// </summary>
        XDocument _doc;

        public NDependReportReader(string reportPath)
        {
            _doc = XDocument.Load(reportPath);
        }

        public NDependReportContainer GetReportInfo()
        {
            // First() throws InvalidOperationException if the element is missing. If an attribute
            // is missing, Attribute returns null and reading .Value throws. Non-numeric text makes
            // the Convert calls throw FormatException. The ApplicationMetrics integers are parsed
            // with the current culture, while the decimals and query counts use the invariant
            // culture.
            XElement applicationMetrics = _doc.Descendants("ApplicationMetrics").First();
            XElement cqlRuleResult = _doc.Descendants("CQLRuleResult").First();
            // This is a lazy query that is enumerated twice, once by Count() and once by Select.
            // Both passes read the same loaded document, so NbCriticalRules matches the size of
            // CriticalRules.
            IEnumerable<XElement> ruleCriticals = _doc.Descendants("RuleCritical");
            return new NDependReportContainer()
            {
                ReportInfo = new NDependReportInfo()
                {
                    NbSourceFiles = Convert.ToInt32(applicationMetrics.Attribute("NbSourceFiles").Value),
                    NbLinesOfCode = Convert.ToInt32(applicationMetrics.Attribute("NbLinesOfCode").Value),
                    PercentPublicType = Convert.ToDecimal(applicationMetrics.Attribute("PercentPublicType").Value,
                            System.Globalization.CultureInfo.InvariantCulture),
                    PercentPublicMethod = Convert.ToDecimal(applicationMetrics.Attribute("PercentPublicMethod").Value,
                            System.Globalization.CultureInfo.InvariantCulture),
                    NbLinesOfComment = Convert.ToInt32(applicationMetrics.Attribute("NbLinesOfComment").Value),
                    NClass = Convert.ToInt32(applicationMetrics.Attribute("NClass").Value),
                    NILInstruction = Convert.ToInt64(applicationMetrics.Attribute("NILInstruction").Value),
                    NNamespaces = Convert.ToInt32(applicationMetrics.Attribute("NNamespaces").Value),
                    NType = Convert.ToInt32(applicationMetrics.Attribute("NType").Value),
                    PercentageComment = Convert.ToDecimal(applicationMetrics.Attribute("PercentageComment").Value,
                            System.Globalization.CultureInfo.InvariantCulture),
                    PercentCodeCoverage = Convert.ToDecimal(applicationMetrics.Attribute("PercentCodeCoverage").Value,
                            System.Globalization.CultureInfo.InvariantCulture),

                    NbCqlQueries = Convert.ToInt32(cqlRuleResult.Attribute("NbQueries").Value,
                            System.Globalization.CultureInfo.InvariantCulture),
                    NbCqlQueriesErrors = Convert.ToInt32(cqlRuleResult.Attribute("NbErrors").Value,
                            System.Globalization.CultureInfo.InvariantCulture),
                    NbCqlQueriesWarnings = Convert.ToInt32(cqlRuleResult.Attribute("NbWarns").Value,
                            System.Globalization.CultureInfo.InvariantCulture),

                    NbCriticalRules = ruleCriticals.Count()
                },

                CriticalRules = new List<NDependCriticalRuleInfo>(
                    ruleCriticals.Select(x => new NDependCriticalRuleInfo() { Name = x.Attribute("FullName").Value }))
            };
        }
    }
}
