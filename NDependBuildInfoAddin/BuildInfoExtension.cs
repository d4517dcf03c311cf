/*
 * Visual Studio add-in that hooks a build summary view into the Team Foundation Build details
 * display. OnConnection stores the DTE object, which both later handlers need, so it has to run
 * first. When startup completes, the Team Foundation Build service is fetched from that object and
 * a new summary factory is registered with its details manager. On shutdown the same factory
 * instance is unregistered.
 */
using System;
using Extensibility;
using Microsoft.VisualStudio.TeamFoundation.Build;
using Microsoft.TeamFoundation.Build.Controls;

namespace NDependBuildInfoAddin
{
    public class BuildInfoExtension : IDTExtensibility2
    {
        private EnvDTE80.DTE2 _applicationObject;
        /// <summary>
        /// Stays null when the build service was unavailable at startup, and the shutdown handler
        /// checks for that before unregistering.
        /// </summary>
        private NDependSummaryFactory _ndependSummaryFactory;

        public void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            _applicationObject = (EnvDTE80.DTE2)application;
        }

        public void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
        }

        public void OnAddInsUpdate(ref Array custom)
        {
        }

        public void OnStartupComplete(ref Array custom)
        {
            var teamFoundationBuild = (IVsTeamFoundationBuild)_applicationObject.DTE.GetObject("Microsoft.VisualStudio.TeamFoundation.Build.VsTeamFoundationBuild");
            // Just a "paranoid" null check...
            if (teamFoundationBuild != null)
            {
                _ndependSummaryFactory = new NDependSummaryFactory();
                teamFoundationBuild.DetailsManager.RegisterSummaryViewFactory(_ndependSummaryFactory);
            }
        }

        public void OnBeginShutdown(ref Array custom)
        {
            // The service is looked up again rather than cached, and the same lookup string is
            // used as at startup.
            var teamFoundationBuild = (IVsTeamFoundationBuild)_applicationObject.DTE.GetObject("Microsoft.VisualStudio.TeamFoundation.Build.VsTeamFoundationBuild");
            // Just a "paranoid" null check...
            if (_ndependSummaryFactory != null && teamFoundationBuild != null)
            {
                teamFoundationBuild.DetailsManager.UnregisterSummaryViewFactory(_ndependSummaryFactory);
            }
        }

    }
}
