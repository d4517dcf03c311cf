// Stand-in for Team Explorer's build details API (Microsoft.TeamFoundation.Build.Controls and
// Microsoft.VisualStudio.TeamFoundation.Build) and for Visual Studio itself (a host program, not rebuilt):
// a DTE2 that gives the Team Foundation Build service, whose details manager keeps the factories registered with it.
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Controls;

namespace Microsoft.TeamFoundation.Build.Controls
{
    public interface IBuildDetailView
    {
    }

    public interface IBuildDetailSection
    {
        object Header { get; }
        string Name { get; }
        int Priority { get; }
    }

    public interface IBuildDetailNode
    {
        object Content { get; }
        string SectionName { get; }
    }

    /// <summary>
    /// Gives the build details view a section of its own and its content, from a build's information.
    /// </summary>
    public interface IBuildDetailFactory
    {
        string Name { get; }
        void LoadData(IBuildDetail build);
        IBuildDetailSection[] CreateSections(IBuildDetailView view);
        IBuildDetailNode[] CreateNodes(IBuildDetailView view);
    }
}

namespace Microsoft.VisualStudio.TeamFoundation.Build
{
    public interface IVsTeamFoundationBuild
    {
        IBuildDetailsManager DetailsManager { get; }
    }

    public interface IBuildDetailsManager
    {
        void RegisterSummaryViewFactory(IBuildDetailFactory factory);
        void UnregisterSummaryViewFactory(IBuildDetailFactory factory);
    }

    /// <summary>
    /// Stand-in for Visual Studio's Team Foundation Build service; its details manager keeps the factories
    /// registered with it, and those unregistered since.
    /// </summary>
    public sealed class TeamFoundationBuildService : IVsTeamFoundationBuild, IBuildDetailsManager
    {
        public IBuildDetailsManager DetailsManager
        {
            get { return this; }
        }

        public List<IBuildDetailFactory> Factories { get; } = new List<IBuildDetailFactory>();
        public List<IBuildDetailFactory> Unregistered { get; } = new List<IBuildDetailFactory>();

        public void RegisterSummaryViewFactory(IBuildDetailFactory factory)
        {
            Factories.Add(factory);
        }

        public void UnregisterSummaryViewFactory(IBuildDetailFactory factory)
        {
            Factories.Remove(factory);
            Unregistered.Add(factory);
        }
    }

    /// <summary>
    /// Stand-in for Visual Studio's automation object (DTE2): its DTE is itself, and GetObject gives the
    /// Team Foundation Build service by name. It answers no other call.
    /// </summary>
    public sealed class VisualStudioDte : RealProxy, IRemotingTypeInfo
    {
        private readonly IVsTeamFoundationBuild _buildService;

        public VisualStudioDte(IVsTeamFoundationBuild buildService) : base(typeof(EnvDTE80.DTE2))
        {
            _buildService = buildService;
        }

        public EnvDTE80.DTE2 Dte
        {
            get { return (EnvDTE80.DTE2)GetTransparentProxy(); }
        }

        public string TypeName { get; set; }

        public bool CanCastTo(System.Type fromType, object o)
        {
            return fromType == typeof(EnvDTE80.DTE2) || fromType == typeof(EnvDTE.DTE) || fromType == typeof(EnvDTE._DTE);
        }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            object result;
            switch (call.MethodName)
            {
                case "get_DTE":
                    result = GetTransparentProxy();
                    break;
                case "GetObject":
                    result = (string)call.Args[0] == "Microsoft.VisualStudio.TeamFoundation.Build.VsTeamFoundationBuild" ? _buildService : null;
                    break;
                default:
                    // Any other call throws NotSupportedException, where Visual Studio would
                    // answer it.
                    throw new System.NotSupportedException("Visual Studio stand-in: " + call.MethodName);
            }
            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
