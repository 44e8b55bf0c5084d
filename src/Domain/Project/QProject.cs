/*
 * Keeps a project's components in an ordered list and the links between them, which are held on
 * both ends: the outbound links of the source and the inbound links of the target. Components
 * hands out a copy of the list, and ReplaceComponent swaps a component in place while rewiring its
 * neighbours' links. The sub-project reuses the same list for the sub-components of a container.
 */
using System.Collections.Generic;
using RalnoTo.Common.Persistence;
using RalnoTo.Common.Persistence.Attribute.Xml;
using RalnoTo.Questor.Domain.Component;

namespace RalnoTo.Questor.Domain.Project
{
    /// <summary>
    /// Components and the links between them. Persisted (version 8.2 files) as component proxies.
    /// </summary>
    [XmlDefault(Ignore = true)]
    public class QProject : IPersistable
    {
        private List<QFieldDevComponent> _components = new List<QFieldDevComponent>();

        public QFieldDevComponent[] Components
        {
            // A new array on each call, so adding or removing components does not disturb a loop
            // over an earlier result.
            get { return _components.ToArray(); }
        }

        /// <summary>
        /// The components read from a file before they are built, or null.
        /// </summary>
        [XmlElement("Components")]
        public List<QfdcPersisterProxy> PersisterComponentValueList { get; set; }

        protected void Add(QFieldDevComponent component)
        {
            _components.Add(component);
        }

        protected void RemoveAll()
        {
            _components.Clear();
        }

        public QFieldDevComponent FindComponent(string id)
        {
            // Gives the first component with the ID, or null.
            return _components.Find(component => component.ID == id);
        }

        public void CreateLink(QFieldDevComponent from, QFieldDevComponent to)
        {
            // A second link between the same pair is ignored. The check looks only at the outbound
            // side, which stays in step with the inbound side as long as links are made here.
            if (!from.OutboundLinks.Contains(to))
            {
                from.OutboundLinks.Add(to);
                to.InboundLinks.Add(from);
            }
        }

        /// <summary>
        /// Puts the new component in the old one's place and links.
        /// </summary>
        public void ReplaceComponent(QFieldDevComponent oldComponent, QFieldDevComponent newComponent)
        {
            // If oldComponent is not in the list, IndexOf gives -1 and the indexer throws an
            // ArgumentOutOfRangeException.
            _components[_components.IndexOf(oldComponent)] = newComponent;
            // The new component's own links are dropped first, so it ends up with exactly the old
            // component's links. The old component's link lists are left unchanged.
            newComponent.InboundLinks.Clear();
            newComponent.OutboundLinks.Clear();
            foreach (QFieldDevComponent from in oldComponent.InboundLinks)
            {
                // The link is replaced in place, so the neighbour keeps its order of links.
                from.OutboundLinks[from.OutboundLinks.IndexOf(oldComponent)] = newComponent;
                newComponent.InboundLinks.Add(from);
            }
            foreach (QFieldDevComponent to in oldComponent.OutboundLinks)
            {
                to.InboundLinks[to.InboundLinks.IndexOf(oldComponent)] = newComponent;
                newComponent.OutboundLinks.Add(to);
            }
        }
    }

    /// <summary>
    /// The sub-components a container component holds.
    /// </summary>
    public class QFieldDevSubProject : QProject
    {
        public QFieldDevSubProject()
        {
        }

        public QFieldDevSubProject(string name)
        {
            Name = name;
        }

        [XmlElement("Name")]
        public string Name { get; set; }

        public QFieldDevComponent[] SubComponents
        {
            get { return Components; }
        }

        public void AddComponent(QFieldDevSubComponent component)
        {
            Add(component);
        }

        public void Clear()
        {
            RemoveAll();
        }
    }
}
