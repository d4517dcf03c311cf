/*
 * Carries the FullName of one RuleCritical element from the report.
 */
namespace NDependActivities
{
    public class NDependCriticalRuleInfo
    {
        private string _name;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
