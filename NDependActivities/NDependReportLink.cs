/*
 * Wraps the report URL so it can be tracked as build information.
 */
namespace NDependActivities
{
    public class NDependReportLink
    {
        private string _url;

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }
    }
}
