using System;
using System.Activities;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Extensibility;
using Microsoft.TeamFoundation.Build.Client;
using Microsoft.TeamFoundation.Build.Controls;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.TeamFoundation.Build;
using NDependActivities;

namespace NDependExample
{
    /// <summary>
    /// Plays the hosts: the TFS build agent that runs NDependActivity on a solution, then Visual Studio,
    /// whose add-in reads that build back into the build details view.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Needs exactly six arguments and returns 2 with the usage text otherwise.
            if (args.Length != 6)
            {
                Console.Error.WriteLine("usage: Example.exe <$/server/Solution.sln> <$/server/folder=local/folder> " +
                    "<NDepend.Console path> <binaries directory> <drop location> <LogNDependDataIntoTfs: true|false>");
                return 2;
            }
            // bool.Parse takes only "true" or "false", in any case, and throws on anything else.
            BuildDetail build = RunBuild(args[0], args[1], args[2], args[3], args[4], bool.Parse(args[5]));
            foreach (IBuildInformationNode node in build.Nodes)
            {
                Console.WriteLine(node.Type + ": " + string.Join(", ", node.Fields.Select(field => field.Key + "=" + field.Value)));
            }
            Console.WriteLine();
            ShowInVisualStudio(build, Console.Out);
            return 0;
        }

        /// <summary>
        /// Runs NDependActivity as the build agent does, in a workspace with one mapping; returns the build with what it tracked.
        /// </summary>
        public static BuildDetail RunBuild(string solution, string mapping, string ndependConsolePath,
            string binariesDirectory, string dropLocation, bool logNDependDataIntoTfs)
        {
            var workspace = new Workspace();
            // The text before the '=' is the server folder and the text after it is the local
            // folder.
            string[] folders = mapping.Split('=');
            workspace.Map(folders[0], folders[1]);
            var build = new BuildDetail(dropLocation);
            var invoker = new WorkflowInvoker(new NDependActivity
            {
                ProjectToBuild = solution,
                NDependConsolePath = ndependConsolePath,
                Workspace = workspace,
                BinariesDirectory = binariesDirectory,
                LogNDependDataIntoTfs = logNDependDataIntoTfs
            });
            // Added as an extension, the build becomes the tracking participant that gets every
            // record NDependActivity tracks.
            invoker.Extensions.Add(build);
            invoker.Invoke();
            return build;
        }

        /// <summary>
        /// Loads the add-in that its .AddIn file names as Visual Studio does, shows the build in the build details view,
        /// and shuts down; returns the Team Foundation Build service that the add-in registered with.
        /// </summary>
        public static TeamFoundationBuildService ShowInVisualStudio(IBuildDetail build, TextWriter output)
        {
            XNamespace ns = "http://schemas.microsoft.com/AutomationExtensibility";
            // Reads the .AddIn file beside the executable. Single throws unless it holds exactly
            // one Addin element.
            XElement registration = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NDependBuildInfoAddin.AddIn"))
                .Descendants(ns + "Addin").Single();
            // The registered assembly path loses its folder and extension to give an
            // assembly-qualified type name. throwOnError makes a missing type throw here instead
            // of passing null on.
            var addIn = (IDTExtensibility2)Activator.CreateInstance(Type.GetType(registration.Element(ns + "FullClassName").Value + ", "
                + Path.GetFileNameWithoutExtension(registration.Element(ns + "Assembly").Value), true));

            var service = new TeamFoundationBuildService();
            Array custom = new object[0];
            // Same order as Visual Studio: connect, then startup complete, which registers the
            // factory, then begin shutdown, which unregisters it.
            addIn.OnConnection(new VisualStudioDte(service).Dte, ext_ConnectMode.ext_cm_Startup, null, ref custom);
            addIn.OnStartupComplete(ref custom);
            foreach (IBuildDetailFactory factory in service.Factories)
            {
                output.WriteLine("Registered: " + factory.Name);
                factory.LoadData(build);
                // A null view passes here because this factory's CreateSections does not read its
                // view.
                foreach (IBuildDetailSection section in factory.CreateSections(null))
                {
                    output.WriteLine("Section: {0}, header \"{1}\", priority {2}", section.Name, section.Header, section.Priority);
                }
            }
            addIn.OnBeginShutdown(ref custom);
            // Lists the factories that OnBeginShutdown took back.
            foreach (IBuildDetailFactory factory in service.Unregistered)
            {
                output.WriteLine("Unregistered: " + factory.Name);
            }
            return service;
        }
    }
}
