/*
 * Holds the content object and section name for one build-detail node, which the factory sets
 * through plain setters with no checks.
 */
using Microsoft.TeamFoundation.Build.Controls;

namespace NDependBuildInfoAddin
{
    public class NDependSummaryNode : IBuildDetailNode
    {
        private object _content;

        public object Content
        {
            get { return _content; }
            set { _content = value; }
        }

        private string _sectionName;

        public string SectionName
        {
            get { return _sectionName; }
            set { _sectionName = value; }
        }
    }
}
