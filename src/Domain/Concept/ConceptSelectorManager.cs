/*
 * Turns a chosen development concept into a new project. ConceptSelectorManager holds one
 * production profile and one project-defaults reader, and Get wraps a ConceptDetails in a
 * ChainConcept that shares them. CreateProject gives the project that same profile object and
 * writes the concept name and the default contracting strategies into it. It then creates the
 * concept's component types in list order, linking each to the one before, and finally adjusts the
 * project cost to its defaults.
 */
using System.Collections.Generic;
using RalnoTo.Questor.DataAccess;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Factory;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Concept
{
    /// <summary>
    /// A development concept: its name and its component types in flow order.
    /// </summary>
    public class ConceptDetails
    {
        private string _name;
        private List<ComponentType> _componentTypes;

        public ConceptDetails(string name, params ComponentType[] componentTypes)
        {
            _name = name;
            // Copies the params array, so later changes to the caller's array do not reach the
            // concept; an empty list gives a project with no components and no links.
            _componentTypes = new List<ComponentType>(componentTypes);
        }

        public string Name
        {
            get { return _name; }
        }

        public IList<ComponentType> ComponentTypes
        {
            get { return _componentTypes; }
        }
    }

    public interface IConcept
    {
        QFieldDevProject CreateProject();
    }

    public class ConceptSelectorManager
    {
        private ProductionProfile _profile;
        private JetProjDefDBReader _projectDefaults;

        public ConceptSelectorManager(ProductionProfile profile, JetProjDefDBReader projectDefaults)
        {
            _profile = profile;
            _projectDefaults = projectDefaults;
        }

        /// <summary>
        /// Each call returns a new ChainConcept, but all of them share this manager's profile, so
        /// every project made from them writes into the same ProductionProfile.
        /// </summary>
        public IConcept Get(ConceptDetails concept)
        {
            return new ChainConcept(concept, _profile, _projectDefaults);
        }

        /// <summary>
        /// Creates the concept's components, linked one to the next.
        /// </summary>
        private class ChainConcept : IConcept
        {
            private ConceptDetails _details;
            private ProductionProfile _profile;
            private JetProjDefDBReader _projectDefaults;

            public ChainConcept(ConceptDetails details, ProductionProfile profile, JetProjDefDBReader projectDefaults)
            {
                _details = details;
                _profile = profile;
                _projectDefaults = projectDefaults;
            }

            public QFieldDevProject CreateProject()
            {
                QFieldDevProject project = new QFieldDevProject();
                project.FieldDevProfile = _profile;
                _profile.Properties["ConceptName"].Parse(_details.Name, true);

                string country = _profile.Properties["Country"].ToString(true);
                bool offshore = _profile.Properties["OffOn"].ToBoolean();
                // Both lookups use the Equipment cost class with the profile's country and
                // offshore flag; a null result leaves the strategy the profile already held.
                string offshoreStrategy = _projectDefaults.GetDefaultContractingStrategyOffshore("Equipment", country, offshore);
                string onshoreStrategy = _projectDefaults.GetDefaultContractingStrategyOnshore("Equipment", country, offshore);
                if (offshoreStrategy != null)
                {
                    _profile.Properties["OffshoreContractingStrategy"].Parse(offshoreStrategy, true);
                }
                if (onshoreStrategy != null)
                {
                    _profile.Properties["OnshoreContractingStrategy"].Parse(onshoreStrategy, true);
                }

                ComponentCreator creator = ComponentCreator.Instance();
                QFieldDevComponent previous = null;
                foreach (ComponentType type in _details.ComponentTypes)
                {
                    // The name passed is the project's next component ID for the type, and this
                    // Create overload adds the component to the project and calculates it, so
                    // CreateLink can join it at once; for types A, B, C the links are A to B and B
                    // to C.
                    QFieldDevComponent component = creator.Create(type, project.NextComponentID(type), project, SpecificType.None);
                    if (previous != null)
                    {
                        project.CreateLink(previous, component);
                    }
                    previous = component;
                }
                project.ProjectCost.AdjustToDefaults();
                return project;
            }
        }
    }
}
