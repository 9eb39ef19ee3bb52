using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace IEeee.Tests
{
    /// <summary>
    /// Each test gets its own settings and a server folder holding the projects First and Second,
    /// each with a Bug and a Task type, and IEeeeConfig pointing at First's Bug.
    /// </summary>
    public abstract class AddinTestBase : IDisposable
    {
        protected readonly string m_Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly string m_Server;

        protected AddinTestBase()
        {
            // Mono keeps isolated storage under $XDG_CONFIG_HOME, read when a store is opened.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_Folder, "config"));
            m_Server = Path.Combine(m_Folder, "server");
            foreach (string project in new[] { "First", "Second" })
            {
                Directory.CreateDirectory(Path.Combine(m_Server, project));
                File.WriteAllText(Path.Combine(m_Server, project, "Bug.xml"), "<WorkItemType name='Bug'>" + Field("Title", "System.Title", "String")
                    + Field("Description", "System.Description", "PlainText") + Field("Repro Steps", "Microsoft.VSTS.TCM.ReproSteps", "Html")
                    + Field("Priority", "Microsoft.VSTS.Common.Priority", "Integer") + "</WorkItemType>");
                File.WriteAllText(Path.Combine(m_Server, project, "Task.xml"), "<WorkItemType name='Task'>" + Field("Title", "System.Title", "String")
                    + Field("Description", "System.Description", "PlainText") + "</WorkItemType>");
            }
            IEeeeConfig config = FreshConfig();
            config.ServerName = m_Server;
            config.ProjectName = "First";
            config.WorkItemTypeName = "Bug";
        }

        private static string Field(string name, string referenceName, string type)
        {
            return string.Format("<Field name='{0}' refname='{1}' type='{2}'/>", name, referenceName, type);
        }

        /// <summary>Drops the loaded settings, so the next use loads them anew, as a new process would.</summary>
        protected static IEeeeConfig FreshConfig()
        {
            typeof(IEeeeConfig).GetField("m_Instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return IEeeeConfig.Instance;
        }

        public virtual void Dispose()
        {
            for (int i = Application.OpenForms.Count - 1; i >= 0; i--)
            {
                Application.OpenForms[i].Dispose();
            }
            Directory.Delete(m_Folder, true);
        }
    }
}
