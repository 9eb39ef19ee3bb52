// Stand-in for the Team Foundation Server client (namespace Microsoft.TeamFoundation.Client): no
// package of it is served and no such server can be had. The server named by the user is a
// folder on this machine; see WorkItemTracking.cs for what it holds. Credentials are not checked.
using System;
using System.IO;
using System.Net;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>Supplies the credentials used to connect to a server.</summary>
    public interface ICredentialsProvider
    {
    }

    /// <summary>
    /// Would ask the user for credentials when a server refuses the current ones; the stand-in
    /// server refuses none, so it never asks.
    /// </summary>
    public class UICredentialsProvider : ICredentialsProvider
    {
    }

    /// <summary>A work item server: here the folder that its name gives.</summary>
    public class TeamFoundationServer
    {
        private readonly string m_Name;

        public TeamFoundationServer(string name, ICredentialsProvider credentialsProvider)
        {
            m_Name = name;
        }

        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>Throws when the server can't be reached: when its folder doesn't exist.</summary>
        public void EnsureAuthenticated()
        {
            if (string.IsNullOrEmpty(m_Name) || !Directory.Exists(m_Name))
            {
                throw new WebException(string.Format("The server {0} can't be reached.", m_Name));
            }
        }

        /// <summary>Returns the WorkItemStore of this server, or null for any other service.</summary>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(WorkItemStore) ? new WorkItemStore(this) : null;
        }
    }
}
