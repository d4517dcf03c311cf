/*
 * Describes the fixed section the factory's node is placed in, with its header text, the name
 * matched by SectionName, and priority 150.
 */
using Microsoft.TeamFoundation.Build.Controls;

namespace NDependBuildInfoAddin
{
    public class NDependSummarySection : IBuildDetailSection
    {
        public object Header
        {
            get { return "NDepend Summary"; }
        }

        public string Name
        {
            get { return "NDependSummary"; }
        }

        public int Priority
        {
            get { return 150; }
        }
    }
}
