// Stand-in for the Team Foundation work item client (namespaces
// Microsoft.TeamFoundation.WorkItemTracking.Client and .Common), with only the members the add-in
// calls. The server is a folder: each sub-folder is a project, each XML file in a project is a
// work item type listing its fields. A saved work item is written to
// <project>/WorkItems/<id>.xml, with copies of its attachments in <project>/WorkItems/<id>/.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.WorkItemTracking.Common;

namespace Microsoft.TeamFoundation.WorkItemTracking.Common
{
    /// <summary>Fields every work item type has, found by their reference names System.*.</summary>
    public enum CoreField
    {
        Title,
        Description
    }
}

namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
    /// <summary>The kinds of field values, as far as the sample server uses them.</summary>
    public enum FieldType
    {
        String,
        Integer,
        PlainText,
        Html,
        History
    }

    /// <summary>The projects of a server.</summary>
    public class WorkItemStore
    {
        private readonly TeamFoundationServer m_Server;
        private readonly ProjectCollection m_Projects = new ProjectCollection();

        internal WorkItemStore(TeamFoundationServer server)
        {
            m_Server = server;
            foreach (string folder in Directory.GetDirectories(server.Name).OrderBy(f => f))
            {
                m_Projects.Add(new Project(this, folder));
            }
        }

        public TeamFoundationServer TeamFoundationServer
        {
            get { return m_Server; }
        }

        public ProjectCollection Projects
        {
            get { return m_Projects; }
        }
    }

    /// <summary>Items found by their names, ignoring case.</summary>
    public abstract class NamedCollection<T> : KeyedCollection<string, T>
    {
        protected NamedCollection()
            : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    public class ProjectCollection : NamedCollection<Project>
    {
        protected override string GetKeyForItem(Project item)
        {
            return item.Name;
        }
    }

    /// <summary>A project: a sub-folder of the server, its work item types the XML files in it.</summary>
    public class Project
    {
        private readonly WorkItemStore m_Store;
        private readonly string m_Folder;
        private readonly WorkItemTypeCollection m_WorkItemTypes = new WorkItemTypeCollection();

        internal Project(WorkItemStore store, string folder)
        {
            m_Store = store;
            m_Folder = folder;
            foreach (string file in Directory.GetFiles(folder, "*.xml").OrderBy(f => f))
            {
                m_WorkItemTypes.Add(new WorkItemType(this, XElement.Load(file)));
            }
        }

        public string Name
        {
            get { return Path.GetFileName(m_Folder); }
        }

        public WorkItemStore Store
        {
            get { return m_Store; }
        }

        public WorkItemTypeCollection WorkItemTypes
        {
            get { return m_WorkItemTypes; }
        }

        internal string Folder
        {
            get { return m_Folder; }
        }
    }

    public class WorkItemTypeCollection : NamedCollection<WorkItemType>
    {
        protected override string GetKeyForItem(WorkItemType item)
        {
            return item.Name;
        }
    }

    /// <summary>A work item type, read from &lt;WorkItemType name=""&gt;&lt;Field name="" refname="" type=""/&gt;...</summary>
    public class WorkItemType
    {
        private readonly Project m_Project;
        private readonly string m_Name;
        private readonly FieldDefinitionCollection m_FieldDefinitions = new FieldDefinitionCollection();

        internal WorkItemType(Project project, XElement definition)
        {
            m_Project = project;
            m_Name = (string)definition.Attribute("name");
            foreach (XElement field in definition.Elements("Field"))
            {
                m_FieldDefinitions.Add(new FieldDefinition((string)field.Attribute("name"), (string)field.Attribute("refname"),
                    (FieldType)Enum.Parse(typeof(FieldType), (string)field.Attribute("type"))));
            }
        }

        public string Name
        {
            get { return m_Name; }
        }

        public Project Project
        {
            get { return m_Project; }
        }

        public FieldDefinitionCollection FieldDefinitions
        {
            get { return m_FieldDefinitions; }
        }
    }

    public class FieldDefinitionCollection : NamedCollection<FieldDefinition>
    {
        protected override string GetKeyForItem(FieldDefinition item)
        {
            return item.Name;
        }

        /// <summary>The core field, found by its reference name; throws when the type lacks it.</summary>
        public FieldDefinition this[CoreField field]
        {
            get { return this.Single(f => f.ReferenceName == "System." + field); }
        }
    }

    public class FieldDefinition
    {
        private readonly string m_Name;
        private readonly string m_ReferenceName;
        private readonly FieldType m_FieldType;

        internal FieldDefinition(string name, string referenceName, FieldType fieldType)
        {
            m_Name = name;
            m_ReferenceName = referenceName;
            m_FieldType = fieldType;
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string ReferenceName
        {
            get { return m_ReferenceName; }
        }

        public FieldType FieldType
        {
            get { return m_FieldType; }
        }
    }

    /// <summary>A new work item of a type; Save writes it under its project with the next free id.</summary>
    public class WorkItem
    {
        private readonly WorkItemType m_Type;
        private readonly FieldCollection m_Fields = new FieldCollection();
        private readonly AttachmentCollection m_Attachments = new AttachmentCollection();

        /// <summary>
        /// Every field starts null here, whereas Team Foundation fills a new work item's fields
        /// with the defaults that its type's rules give.
        /// </summary>
        public WorkItem(WorkItemType type)
        {
            m_Type = type;
            foreach (FieldDefinition definition in type.FieldDefinitions)
            {
                m_Fields.Add(new Field(definition));
            }
        }

        public WorkItemType Type
        {
            get { return m_Type; }
        }

        public string Title
        {
            get { return (string)m_Fields[m_Type.FieldDefinitions[CoreField.Title].Name].Value; }
            set { m_Fields[m_Type.FieldDefinitions[CoreField.Title].Name].Value = value; }
        }

        public FieldCollection Fields
        {
            get { return m_Fields; }
        }

        public AttachmentCollection Attachments
        {
            get { return m_Attachments; }
        }

        /// <summary>
        /// This Save checks no field and writes each non-null value as it stands, unlike Team
        /// Foundation, whose Save throws a ValidationException when a field is invalid or a
        /// required one is empty.
        /// </summary>
        public void Save()
        {
            string folder = Path.Combine(m_Type.Project.Folder, "WorkItems");
            Directory.CreateDirectory(folder);
            int id;
            int newId = 1 + Directory.GetFiles(folder, "*.xml")
                .Select(f => int.TryParse(Path.GetFileNameWithoutExtension(f), out id) ? id : 0)
                .DefaultIfEmpty(0).Max();
            string attachmentFolder = Path.Combine(folder, newId.ToString());
            Directory.CreateDirectory(attachmentFolder);
            foreach (Attachment attachment in m_Attachments)
            {
                File.Copy(attachment.Path, Path.Combine(attachmentFolder, attachment.Name));
            }
            new XElement("WorkItem", new XAttribute("id", newId), new XAttribute("type", m_Type.Name),
                m_Fields.Where(f => f.Value != null).Select(f => new XElement("Field",
                    new XAttribute("name", f.Name), new XAttribute("refname", f.FieldDefinition.ReferenceName), f.Value)),
                m_Attachments.Select(a => new XElement("Attachment", new XAttribute("name", a.Name), new XAttribute("comment", a.Comment))))
                .Save(Path.Combine(folder, newId + ".xml"));
        }
    }

    public class FieldCollection : NamedCollection<Field>
    {
        protected override string GetKeyForItem(Field item)
        {
            return item.Name;
        }
    }

    public class Field
    {
        private readonly FieldDefinition m_FieldDefinition;

        internal Field(FieldDefinition fieldDefinition)
        {
            m_FieldDefinition = fieldDefinition;
        }

        public string Name
        {
            get { return m_FieldDefinition.Name; }
        }

        public FieldDefinition FieldDefinition
        {
            get { return m_FieldDefinition; }
        }

        public object Value { get; set; }
    }

    public class AttachmentCollection : Collection<Attachment>
    {
    }

    /// <summary>A file to attach; Save copies it.</summary>
    public class Attachment
    {
        private readonly string m_Path;
        private readonly string m_Comment;

        public Attachment(string path, string comment)
        {
            m_Path = path;
            m_Comment = comment;
        }

        public string Name
        {
            get { return System.IO.Path.GetFileName(m_Path); }
        }

        public string Comment
        {
            get { return m_Comment; }
        }

        internal string Path
        {
            get { return m_Path; }
        }
    }
}
