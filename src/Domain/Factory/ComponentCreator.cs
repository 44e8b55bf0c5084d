using System;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Factory
{
    /// <summary>
    /// Creates the component class of each component type.
    /// </summary>
    public class ComponentCreator
    {
        private static readonly ComponentCreator _instance = new ComponentCreator();

        public static ComponentCreator Instance()
        {
            return _instance;
        }

        /// <summary>
        /// A new component with the next ID of its type, added to the project and calculated.
        /// </summary>
        public QFieldDevComponent Create(ComponentType type, string name, QFieldDevProject project, object componentSpecific)
        {
            SpecificType specificType = componentSpecific is SpecificType ? (SpecificType)componentSpecific : SpecificType.None;
            QFieldDevComponent component = Create(type, name, project.NextComponentID(type), project, specificType);
            project.AddComponent(component);
            component.CalculateMeOnly();
            return component;
        }

        /// <summary>
        /// A component with the ID given (as read from a file); the project does not hold it yet.
        /// </summary>
        public QFieldDevComponent Create(ComponentType type, string name, string id, QFieldDevProject project, SpecificType specificType)
        {
            QFieldDevComponent component;
            switch (type)
            {
                case ComponentType.Pipeline:
                    component = new PipelineComponent(name, id, project);
                    break;
                case ComponentType.Subsea:
                    component = new SubseaComponent(name, id, project);
                    break;
                case ComponentType.REGASIFICATION:
                    component = new RegasificationComponent(name, id, project);
                    break;
                case ComponentType.LNG_TANK:
                    component = new LngTankComponent(name, id, project);
                    break;
                default:
                    throw new ArgumentException("There is no component of type " + type + ".", "type");
            }
            component.SpecificType = specificType == SpecificType.Invalid ? SpecificType.None : specificType;
            return component;
        }
    }
}
