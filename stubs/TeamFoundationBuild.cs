// Stand-in for the TFS 2010 build API that the project calls (Microsoft.TeamFoundation.Build.Client, .Workflow,
// .Workflow.Activities, .Workflow.Tracking and Microsoft.TeamFoundation.VersionControl.Client), doing its work here,
// and for the TFS build itself (a server, not rebuilt): BuildDetail keeps what a build tracks as information nodes.
using System;
using System.Activities;
using System.Activities.Tracking;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Workflow;
using Microsoft.TeamFoundation.Build.Workflow.Tracking;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Build.Client
{
    public enum HostEnvironmentOption
    {
        Controller,
        All
    }

    public enum BuildMessageImportance
    {
        Normal
    }

    /// <summary>
    /// Marks a build activity and where the build may run it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BuildActivityAttribute : Attribute
    {
        /// <summary>
        /// The host environment is discarded in this stub, unlike TFS, whose attribute keeps it for
        /// the build to check where the activity may run.
        /// </summary>
        public BuildActivityAttribute(HostEnvironmentOption hostEnvironment)
        {
        }
    }

    public interface IBuildDetail
    {
        string DropLocation { get; }
        IBuildInformation Information { get; }
    }

    public interface IBuildInformation
    {
        List<IBuildInformationNode> GetNodesByType(string type, bool recursive);
    }

    public interface IBuildInformationNode
    {
        string Type { get; }
        Dictionary<string, string> Fields { get; }
    }

    /// <summary>
    /// Stand-in for a TFS build: a workflow extension that keeps each record tracked during the build as an
    /// information node, in order, whose Type is the record's value type name and whose Fields are its properties.
    /// </summary>
    public sealed class BuildDetail : TrackingParticipant, IBuildDetail, IBuildInformation
    {
        private readonly List<IBuildInformationNode> _nodes = new List<IBuildInformationNode>();

        public BuildDetail(string dropLocation)
        {
            DropLocation = dropLocation;
        }

        public string DropLocation { get; }

        public IBuildInformation Information
        {
            get { return this; }
        }

        public IEnumerable<IBuildInformationNode> Nodes
        {
            get { return _nodes; }
        }

        /// <summary>
        /// The recursive flag is ignored and nodes have no children in this stub, unlike TFS, which
        /// also searches child nodes when it is true.
        /// </summary>
        public List<IBuildInformationNode> GetNodesByType(string type, bool recursive)
        {
            return _nodes.Where(node => node.Type == type).ToList();
        }

        protected internal override void Track(object record)
        {
            object value = record.GetType().GetProperty("Value").GetValue(record, null);
            _nodes.Add(new InformationNode
            {
                Type = value.GetType().Name,
                Fields = value.GetType().GetProperties().ToDictionary(property => property.Name,
                    property => Convert.ToString(property.GetValue(value, null), CultureInfo.InvariantCulture))
            });
        }

        private sealed class InformationNode : IBuildInformationNode
        {
            public string Type { get; set; }
            public Dictionary<string, string> Fields { get; set; }
        }
    }
}

namespace Microsoft.TeamFoundation.Build.Workflow
{
    public sealed class BuildMessage
    {
        public string Message { get; set; }
        public BuildMessageImportance Importance { get; set; }
    }

    public sealed class BuildWarning
    {
        public string Message { get; set; }
    }

    public sealed class BuildError
    {
        public string Message { get; set; }
    }
}

namespace Microsoft.TeamFoundation.Build.Workflow.Tracking
{
    public sealed class BuildInformationRecord<T> where T : class
    {
        public T Value { get; set; }
    }
}

namespace Microsoft.TeamFoundation.Build.Workflow.Activities
{
    public static class BuildTrackingExtensions
    {
        public static void TrackBuildMessage(this CodeActivityContext context, string message,
            BuildMessageImportance importance = BuildMessageImportance.Normal)
        {
            context.Track(new BuildInformationRecord<BuildMessage> { Value = new BuildMessage { Message = message, Importance = importance } });
        }

        public static void TrackBuildWarning(this CodeActivityContext context, string message)
        {
            context.Track(new BuildInformationRecord<BuildWarning> { Value = new BuildWarning { Message = message } });
        }

        public static void TrackBuildError(this CodeActivityContext context, string message)
        {
            context.Track(new BuildInformationRecord<BuildError> { Value = new BuildError { Message = message } });
        }
    }

    public sealed class WriteBuildMessage : CodeActivity
    {
        public InArgument<string> Message { get; set; }

        /// <summary>
        /// Every message is tracked with Normal importance in this stub, unlike the TFS activity,
        /// which takes an Importance argument.
        /// </summary>
        protected override void Execute(CodeActivityContext context)
        {
            context.TrackBuildMessage(Message.Get(context));
        }
    }

    public sealed class WriteBuildWarning : CodeActivity
    {
        public InArgument<string> Message { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            context.TrackBuildWarning(Message.Get(context));
        }
    }

    public sealed class WriteBuildError : CodeActivity
    {
        public InArgument<string> Message { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            context.TrackBuildError(Message.Get(context));
        }
    }

    public enum ConvertWorkspaceItemDirection
    {
        ServerToLocal
    }

    /// <summary>
    /// Converts a server path to its local path through the workspace's mappings.
    /// </summary>
    public sealed class ConvertWorkspaceItem : CodeActivity
    {
        public ConvertWorkspaceItemDirection Direction { get; set; }
        public InArgument<string> Input { get; set; }
        public InArgument<Workspace> Workspace { get; set; }
        public OutArgument<string> Result { get; set; }

        /// <summary>
        /// Direction is ignored and only server-to-local conversion is done in this stub, unlike
        /// TFS, which also converts local paths to server paths.
        /// </summary>
        protected override void Execute(CodeActivityContext context)
        {
            Result.Set(context, Workspace.Get(context).GetLocalItemForServerItem(Input.Get(context)));
        }
    }

    public sealed class ExpandEnvironmentVariables : CodeActivity
    {
        public InArgument<string> Input { get; set; }
        public OutArgument<string> Result { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            Result.Set(context, Environment.ExpandEnvironmentVariables(Input.Get(context)));
        }
    }

    /// <summary>
    /// Runs a program to its end; hands each line it writes on stdout to OutputDataReceived as it comes, then each
    /// line it wrote on stderr to ErrorDataReceived, and sets Result to its exit code.
    /// </summary>
    public sealed class InvokeProcess : CodeActivity
    {
        public InArgument<string> FileName { get; set; }
        public InArgument<string> Arguments { get; set; }
        public ActivityAction<string> OutputDataReceived { get; set; }
        public ActivityAction<string> ErrorDataReceived { get; set; }
        public OutArgument<int> Result { get; set; }

        protected override void Execute(CodeActivityContext context)
        {
            var startInfo = new ProcessStartInfo(FileName.Get(context), Arguments.Get(context))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            var errors = new List<string>();
            using (Process process = Process.Start(startInfo))
            {
                process.ErrorDataReceived += (sender, e) =>
                {
                    lock (errors)
                    {
                        if (e.Data != null)
                        {
                            errors.Add(e.Data);
                        }
                    }
                };
                process.BeginErrorReadLine();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    OutputDataReceived.Invoke(context, line);
                }
                process.WaitForExit();
                // Stderr lines reach ErrorDataReceived only after the process exits in this stub,
                // unlike TFS, which hands each line to its handler as it arrives.
                foreach (string error in errors)
                {
                    ErrorDataReceived.Invoke(context, error);
                }
                Result.Set(context, process.ExitCode);
            }
        }
    }
}

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    /// <summary>
    /// A version control workspace: server folders ($/...) mapped to local folders.
    /// </summary>
    public sealed class Workspace
    {
        private readonly Dictionary<string, string> _mappings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public void Map(string serverPath, string localPath)
        {
            _mappings[serverPath.TrimEnd('/')] = localPath;
        }

        /// <summary>
        /// The local path of a server item under the closest mapped folder; server paths ignore case.
        /// </summary>
        public string GetLocalItemForServerItem(string serverItem)
        {
            KeyValuePair<string, string> mapping = _mappings
                .Where(m => serverItem.StartsWith(m.Key + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(m => m.Key.Length).FirstOrDefault();
            if (mapping.Key == null)
            {
                throw new InvalidOperationException("No workspace mapping for " + serverItem);
            }
            return Path.Combine(mapping.Value, serverItem.Substring(mapping.Key.Length + 1).Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
