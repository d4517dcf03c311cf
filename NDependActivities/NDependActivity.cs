/*
 * Defines a TFS build activity that runs the NDepend console on a solution and can record the
 * results in the build. Its body is a Sequence built on demand. It maps the solution's server path
 * to a local path, derives the .ndproj path beside it, and continues only if that file exists. It
 * then computes the report folder, expands the console path and runs the console, sending standard
 * output to build messages and standard error to build warnings. A nonzero exit code becomes a
 * build error. When logging is on, NDependDataLog reads NDependMain.xml from the report folder and
 * records a link to NDependReport.html under the drop location.
 */
using System.Activities;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using System.ComponentModel;
using Microsoft.TeamFoundation.Build.Workflow.Activities;
using System.Activities.Statements;
using Microsoft.TeamFoundation.Build.Workflow;
using System;
using System.IO;
using System.Linq;

namespace NDependActivities
{
    /// <summary>
    /// A custom Tfs build activity.
    /// Invoke NDepend console runner to assess project solution analysis rules and create an HTML report.
    /// Store NDepend project analysis KPIs and main information files as build information nodes.
    /// </summary>
    [BuildActivity(HostEnvironmentOption.Controller)]
    public class NDependActivity : Activity
    {
        /// <summary>
        /// The file name of this path, once mapped to a local path, fixes two things: swapping
        /// ".sln" for ".ndproj" gives the NDepend project, and the name without its extension names
        /// the report folder.
        /// </summary>
        [Description("The server path to the solution to analayze")]
        [RequiredArgument]
        public InArgument<string> ProjectToBuild { get; set; }

        /// <summary>
        /// Environment variables in this path are expanded only after the .ndproj file is found,
        /// just before the console is started.
        /// </summary>
        [Description("The path to the ndepend.console.exe on the Build Agent machine. You may use env variables.")]
        [RequiredArgument]
        public InArgument<string> NDependConsolePath { get; set; }

        /// <summary>
        /// The Tfs Workspace performing the build.
        /// This activity will convert server path to local build path through this workspace.
        /// </summary>
        [RequiredArgument]
        [Description("The current build Workspace")]
        [DefaultValue("Workspace")]
        public InArgument<Workspace> Workspace { get; set; }

        /// <summary>
        /// When this is false, NDependMain.xml is not read and only a "Skipped" message is written.
        /// </summary>
        [DefaultValue(true)]
        [Description("Whether to store NDepend data into the build reports as build information nodes.")]
        public InArgument<bool> LogNDependDataIntoTfs { get; set; }

        /// <summary>
        /// The report folder is created here as "&lt;solution name&gt;-NDepend", but the link
        /// recorded in TFS points to a folder of the same name under the build's drop location.
        /// </summary>
        [RequiredArgument]
        [Description("The current build Workspace")]
        [DefaultValue("BinariesDirectory")]
        public InArgument<string> BinariesDirectory { get; set; }

        /// <summary>
        /// The workflow runtime calls the Implementation delegate to get this activity's body, so
        /// CreateBody runs then rather than inside the constructor.
        /// </summary>
        public NDependActivity()
        {
            Implementation = () => CreateBody();
        }

        /// <summary>
        /// Builds the activity tree. Its lambdas capture this activity's arguments and the local
        /// variables, and read both through the environment only when each step runs.
        /// </summary>
        private Activity CreateBody()
        {
            // These variables are declared on the outer Sequence, so every nested activity can
            // read and write them.
            Variable<string> projectLocalPath = new Variable<string>();
            Variable<string> ndependConsolePath = new Variable<string>();
            // Receives the console's exit code; the code below counts only 0 as "rules passed".
            Variable<int> ndependResult = new Variable<int>();
            Variable<string> ndependReportDirectory = new Variable<string>();
            Variable<string> ndependReportDirectoryName = new Variable<string>();
            Variable<string> ndependProjectPath = new Variable<string>();
            // The InvokeProcess handlers bind each line of output to these delegate arguments, one
            // line per invocation of the handler.
            DelegateInArgument<string> message = new DelegateInArgument<string>();
            DelegateInArgument<string> warning = new DelegateInArgument<string>();

            // The steps run in order, and each one reads values that earlier steps wrote. The
            // local solution path is needed before the .ndproj path and the folder name. The
            // folder name is needed before the folder path. The expanded console path must exist
            // before the process starts.
            return new Sequence()
            {
                // Store vars

                Variables =
                {
                    projectLocalPath,
                    ndependConsolePath,
                    ndependReportDirectory,
                    ndependReportDirectoryName,
                    ndependResult,
                    ndependProjectPath
                },

                Activities =
                {
                    // Convert server project path to local build path :
                    new ConvertWorkspaceItem()
                    {
                        // This step writes the local solution path to projectLocalPath. The next
                        // Assign turns a path such as "C:\Build\Src\App.sln" into
                        // "C:\Build\Src\App.ndproj", so the NDepend project must sit beside the
                        // solution with the same base name.
                        DisplayName = "Convert project server path to local build path",
                        Direction = ConvertWorkspaceItemDirection.ServerToLocal,
                        Input = new InArgument<string>((env) => ProjectToBuild.Get(env)),
                        Workspace = new InArgument<Workspace>((env) => Workspace.Get(env)),
                        Result = projectLocalPath,
                    },
                                         
                    // Compute NDepend project file full path (simply replacing .sln extension by .ndproj) :
                    new Assign<string>()
                    {
                        DisplayName = "Set the NDepend project path",
                        To = new OutArgument<string>(ndependProjectPath),
                        Value = new InArgument<string>(
                            (env) => projectLocalPath.Get(env).Replace(".sln", ".ndproj"))
                    },

                    new If()
                    {
                        DisplayName = "If the NDepend project file exists",
                        Condition = new InArgument<bool>(
                                env => File.Exists(ndependProjectPath.Get(env))),

                        Then = new Sequence()
                        {
                            DisplayName = "Prepare NDepend execution",
                            Activities = {
                                new Assign<string>()
                                {
                                    // For "App.sln" the name is "App-NDepend", and the next step
                                    // combines it with BinariesDirectory, giving for example
                                    // "D:\Bin\App-NDepend". A nonzero exit code is recorded as a
                                    // build error. That does not stop the sequence, so the logging
                                    // step still runs afterwards.
                                    DisplayName = "Set the NDepend report directory name",
                                    To = new OutArgument<string>(ndependReportDirectoryName),
                                    Value = new InArgument<string>(
                                        env => Path.GetFileNameWithoutExtension(projectLocalPath.Get(env))+"-NDepend")
                                },

                                new Assign<string>()
                                {
                                    DisplayName = "Set the NDepend report directory path",
                                    To = new OutArgument<string>(ndependReportDirectory),
                                    Value = new InArgument<string>(
                                        env => Path.Combine(BinariesDirectory.Get(env), ndependReportDirectoryName.Get(env)))
                                },

                                new ExpandEnvironmentVariables()
                                {
                                    DisplayName = "Expand environment variables from NDepend console path",
                                    Input = new InArgument<string>((env) => NDependConsolePath.Get(env)),
                                    Result = new OutArgument<string>(ndependConsolePath)
                                },

                                // Execute NDepend batch :
                                new InvokeProcess()
                                {
                                    DisplayName = "Invoke NDepend console executable",
                                    FileName = ndependConsolePath,

                                    Arguments = new InArgument<string>(
                                        env => this.buildCommandLine(
                                            ndependProjectPath.Get(env), 
                                            ndependReportDirectory.Get(env))),

                                    OutputDataReceived = new ActivityAction<string>
                                    {
                                        Argument = message,
                                        Handler = new WriteBuildMessage
                                        {
                                            Message = message
                                        }
                                    },

                                    ErrorDataReceived = new ActivityAction<string>
                                    {
                                        Argument = warning,
                                        Handler = new WriteBuildWarning
                                        {
                                            Message = warning
                                        }
                                    },
                                    Result = ndependResult,
                                },

                                new If()
                                {
                                    DisplayName = "If NDepend console reported no error",
                                    Condition = new InArgument<bool>(env => ndependResult.Get(env) == 0),
                                    Then = new WriteBuildMessage() { Message = "NDepend rules successfully passed." },
                                    Else = new WriteBuildError()
                                    {
                                        Message = new InArgument<string>(
                                            env => String.Format("Some NDepend critical rules are unsatisfied in project {0}. " +
                                                "Please look at the NDepend report for more details.",
                                                    Path.GetFileNameWithoutExtension(projectLocalPath.Get(env))))
                                    }
                                },

                                new If()
                                {
                                    DisplayName = "If NDepend data must me logged into TFS",
                                    Condition = new InArgument<bool>(env => LogNDependDataIntoTfs.Get(env)),
                                    Then = new NDependDataLog()
                                    {
                                        ReportPath = new InArgument<string>(
                                            env => Path.Combine(ndependReportDirectory.Get(env), "NDependMain.xml")),
                                        
                                        ReportLink = new InArgument<string>(
                                            env => buildReportLinkUrl(env, ndependReportDirectoryName.Get(env)))
                                    },
                                    Else = new WriteBuildMessage() { Message = "Skipped logging NDepend data into Tfs" }
                                }
                                    
                            }
                        },

                        Else = new WriteBuildError() 
                        {
                            Message = new InArgument<string>(env =>
                                    "NDepend project file " +ndependProjectPath.Get(env) + " not found.") 
                        }
                    }
                }
            };
        }

        /// <summary>
        /// This runs inside the lambda for NDependDataLog's ReportLink argument, so it uses that
        /// activity's context to get the IBuildDetail extension. The result is built with
        /// Path.Combine, giving a file path such as "&lt;drop&gt;\App-NDepend\NDependReport.html"
        /// rather than a web address.
        /// </summary>
        private string buildReportLinkUrl(ActivityContext context, string ndependReportDirectoryName)
        {
            var buildDetail = context.GetExtension<IBuildDetail>();
            return Path.Combine(buildDetail.DropLocation, ndependReportDirectoryName, "NDependReport.html");
        }

        private string buildCommandLine(string ndependProjectPath, string ndependReportDirectory)
        {
            // Example: "C:\Src\App.ndproj" /OutDir "D:\Bin\App-NDepend". The quotes keep paths
            // that contain spaces as single arguments.
            return String.Format("\"{0}\" /OutDir \"{1}\"", ndependProjectPath, ndependReportDirectory);
        }
    }
}
