using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Client;
using EVRITOR;

namespace IEeee
{
    /// <summary>
    /// The add-in's saved choices, and its connection to the selected server, project and work
    /// item type. The selection is saved by name and found again by Begin/EndConnectToSelectedTFS.
    /// </summary>
    public class IEeeeConfig : AddinConfig
    {
        private static IEeeeConfig m_Instance;

        /// <summary>Null until a connection finds the saved names, or a type is selected.</summary>
        private WorkItemType m_SelectedWorkItemType;

        private delegate bool ConnectInvoker(ICredentialsProvider credentialsProvider);

        private IEeeeConfig()
            : base("IEeee.config")
        {
            Load();
        }

        /// <summary>The settings, loaded when first asked for.</summary>
        public static IEeeeConfig Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new IEeeeConfig();
                }
                return m_Instance;
            }
        }

        public bool IncludeScreenShot { get { return GetOption(); } set { SetValue(value); } }
        public bool IncludeSourceHtml { get { return GetOption(); } set { SetValue(value); } }
        public bool IncludeScriptFiles { get { return GetOption(); } set { SetValue(value); } }
        public bool IncludeStyleSheets { get { return GetOption(); } set { SetValue(value); } }
        public bool IncludeBrowserDetails { get { return GetOption(); } set { SetValue(value); } }
        public bool IncludeFramesAndIFrames { get { return GetOption(); } set { SetValue(value); } }
        public bool ApplyDefaultValues { get { return GetOption(); } set { SetValue(value); } }

        /// <summary>The work item field that was last chosen to hold the description.</summary>
        public string DescriptionFieldName { get { return GetText(); } set { SetValue(value); } }

        public string ServerName { get { return GetText(); } set { SetValue(value); } }
        public string ProjectName { get { return GetText(); } set { SetValue(value); } }
        public string WorkItemTypeName { get { return GetText(); } set { SetValue(value); } }

        /// <summary>An option never saved reads as checked, as the dialog's designer has it.</summary>
        private bool GetOption([CallerMemberName] string name = null)
        {
            object value = Properties[name];
            return value is bool ? (bool)value : true;
        }

        private string GetText([CallerMemberName] string name = null)
        {
            return Properties[name] as string;
        }

        private void SetValue(object value, [CallerMemberName] string name = null)
        {
            Properties[name] = value;
        }

        /// <summary>
        /// The default values of a work item type's fields, field name to value. The table is kept
        /// in the settings, so what is put in it is written by the next Save.
        /// </summary>
        public Hashtable GetFieldDefaultValues(string workItemTypeName)
        {
            string key = "FieldDefaultValues:" + workItemTypeName;
            if (!(Properties[key] is Hashtable))
            {
                Properties[key] = new Hashtable();
            }
            return (Hashtable)Properties[key];
        }

        public bool HasEnoughInfoToConnect
        {
            get
            {
                return !string.IsNullOrEmpty(ServerName) && !string.IsNullOrEmpty(ProjectName) && !string.IsNullOrEmpty(WorkItemTypeName);
            }
        }

        public bool IsConnectedToSelectedTFS
        {
            get { return m_SelectedWorkItemType != null; }
        }

        /// <summary>Setting it selects its project and server too, and keeps their names.</summary>
        public WorkItemType SelectedWorkItemType
        {
            get
            {
                return m_SelectedWorkItemType;
            }
            set
            {
                m_SelectedWorkItemType = value;
                ServerName = value.Project.Store.TeamFoundationServer.Name;
                ProjectName = value.Project.Name;
                WorkItemTypeName = value.Name;
            }
        }

        public Project SelectedProject
        {
            get { return m_SelectedWorkItemType.Project; }
        }

        public TeamFoundationServer SelectedServer
        {
            get { return SelectedProject.Store.TeamFoundationServer; }
        }

        /// <summary>Connects to the named server; throws when it can't be reached.</summary>
        public static WorkItemStore GetWorkItemStore(string serverName, ICredentialsProvider credentialsProvider)
        {
            TeamFoundationServer server = new TeamFoundationServer(serverName, credentialsProvider);
            server.EnsureAuthenticated();
            return (WorkItemStore)server.GetService(typeof(WorkItemStore));
        }

        /// <summary>
        /// Starts connecting to the saved server, project and work item type on a worker thread;
        /// callback runs there when it ends.
        /// </summary>
        public IAsyncResult BeginConnectToSelectedTFS(ICredentialsProvider credentialsProvider, AsyncCallback callback)
        {
            ConnectInvoker connect = new ConnectInvoker(ConnectToSelectedTFS);
            return connect.BeginInvoke(credentialsProvider, callback, connect);
        }

        /// <summary>
        /// True when the server, the project and the work item type were all found; rethrows what
        /// made the connection fail.
        /// </summary>
        public bool EndConnectToSelectedTFS(IAsyncResult result)
        {
            return ((ConnectInvoker)result.AsyncState).EndInvoke(result);
        }

        private bool ConnectToSelectedTFS(ICredentialsProvider credentialsProvider)
        {
            m_SelectedWorkItemType = null;
            WorkItemStore store = GetWorkItemStore(ServerName, credentialsProvider);
            if (store.Projects.Contains(ProjectName) && store.Projects[ProjectName].WorkItemTypes.Contains(WorkItemTypeName))
            {
                m_SelectedWorkItemType = store.Projects[ProjectName].WorkItemTypes[WorkItemTypeName];
            }
            return IsConnectedToSelectedTFS;
        }
    }
}
