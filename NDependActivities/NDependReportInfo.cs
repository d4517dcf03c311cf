/*
 * Holds the solution-wide metrics and the query and rule counts read from NDependMain.xml.
 * NDependReportReader sets every property, and NDependDataLog tracks the whole object as one build
 * information record.
 */
using System.Linq;

namespace NDependActivities
{
    /// <summary>
    /// Info parsed from NDependMain.xml
    /// </summary>
    public class NDependReportInfo
    {
        private int _nbSourceFiles;
        private int _nbLinesOfCode;
        private int _nbLinesOfComment;
        /// <summary>
        /// Parsed from the PercentageComment attribute with the invariant culture, so "12.5" reads
        /// as 12.5 on any agent locale.
        /// </summary>
        private decimal _percentageComment;
        private int _nType;
        private int _nClass;
        /// <summary>
        /// Typed as long because the reader converts NILInstruction with Convert.ToInt64.
        /// </summary>
        private long _nILInstruction;
        private int _nNamespaces;

        public int NbSourceFiles
        {
            get { return _nbSourceFiles; }
            set { _nbSourceFiles = value; }
        }
        public int NbLinesOfCode
        {
            get { return _nbLinesOfCode; }
            set { _nbLinesOfCode = value; }
        }
        public int NbLinesOfComment
        {
            get { return _nbLinesOfComment; }
            set { _nbLinesOfComment = value; }
        }
        public decimal PercentageComment
        {
            get { return _percentageComment; }
            set { _percentageComment = value; }
        }

        public int NType
        {
            get { return _nType; }
            set { _nType = value; }
        }
        public int NClass
        {
            get { return _nClass; }
            set { _nClass = value; }
        }
        public long NILInstruction
        {
            get { return _nILInstruction; }
            set { _nILInstruction = value; }
        }
        public int NNamespaces
        {
            get { return _nNamespaces; }
            set { _nNamespaces = value; }
        }

        /// <summary>
        /// Like the other percentages, this comes from an ApplicationMetrics attribute parsed as a
        /// decimal with the invariant culture.
        /// </summary>
        private decimal _percentCodeCoverage;
        public decimal PercentCodeCoverage
        {
            get { return _percentCodeCoverage; }
            set { _percentCodeCoverage = value; }
        }

        private decimal _percentPublicType;
        public decimal PercentPublicType
        {
            get { return _percentPublicType; }
            set { _percentPublicType = value; }
        }

        private decimal _percentPublicMethod;
        public decimal PercentPublicMethod
        {
            get { return _percentPublicMethod; }
            set { _percentPublicMethod = value; }
        }

        // Queries
        private int _nbCqlQueries;
        /// <summary>
        /// Filled from the NbQueries attribute of the first CQLRuleResult element.
        /// </summary>
        public int NbCqlQueries
        {
            get { return _nbCqlQueries; }
            set { _nbCqlQueries = value; }
        }

        private int _nbCqlQueriesWarnings;
        /// <summary>
        /// Filled from the NbWarns attribute of the first CQLRuleResult element.
        /// </summary>
        public int NbCqlQueriesWarnings
        {
            get { return _nbCqlQueriesWarnings; }
            set { _nbCqlQueriesWarnings = value; }
        }

        private int _nbCqlQueriesErrors;
        /// <summary>
        /// Filled from the NbErrors attribute of the first CQLRuleResult element.
        /// </summary>
        public int NbCqlQueriesErrors
        {
            get { return _nbCqlQueriesErrors; }
            set { _nbCqlQueriesErrors = value; }
        }

        // Rules
        private int _nbCriticalRules;
        /// <summary>
        /// Set to the number of RuleCritical elements, so it equals the length of the container's
        /// CriticalRules list.
        /// </summary>
        public int NbCriticalRules
        {
            get { return _nbCriticalRules; }
            set { _nbCriticalRules = value; }
        }
    }
}
