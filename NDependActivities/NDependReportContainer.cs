/*
 * Pairs the parsed solution metrics with the list of critical rules.
 */
using System.Collections.Generic;

namespace NDependActivities
{
    public class NDependReportContainer
    {
        public NDependReportInfo ReportInfo;
        public List<NDependCriticalRuleInfo> CriticalRules;
    }
}
