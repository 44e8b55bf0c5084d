/*
 * Defines the cost models of field-development components. Each constructor adds input properties
 * with their defaults, then line items that each name a cost centre and a quantity taken from a
 * property. The subsea component is a container: its wells and manifolds live in two sub-projects,
 * and its CalculateMeOnly calculates them first, counts the wells and writes their summed capex
 * and decommissioning costs into two imported line items before running the base calculation. The
 * regasification plant and the LNG tank override IsOffshore to false.
 */
using System;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Component
{
    /// <summary>
    /// A pipeline: line pipe and its installation by length, and design and project management as a
    /// percentage of them.
    /// </summary>
    public class PipelineComponent : QFieldDevComponent
    {
        public PipelineComponent(string name, string id, QFieldDevProject project) : base(ComponentType.Pipeline, name, id, project)
        {
            AddProperty(new QValue("Length", QValueType.Real, CoreUnitCategoryID.Length), 10000.0).ChangeUnit(QUnitID.Kilometre);
            AddProperty(new QValue("Diameter", QValueType.Real), 12.0);

            // Line pipe and pipe installation hang under this subtotal rather than CostRoot, so
            // they are the items the design percentage refers to.
            QCostValue facilities = CostRoot.AddLineItem(new QCostValue("Facilities", "Facilities", QCostValue.QCostValueType.Subtotal));
            AddLineItem(facilities, "Linepipe", "Line pipe", "Linepipe", Quantity("Length", QUnitID.Kilometre));
            AddLineItem(facilities, "PipeInstallation", "Pipe installation", "Installation", Quantity("Length", QUnitID.Kilometre));
            // A Percentage line item of 8 whose PercentageOf names the Facilities item by its id,
            // so the two ids must stay the same.
            QCostValue design = CostRoot.AddLineItem(new QCostValue("DesignAndPM", "Design and project management", QCostValue.QCostValueType.Percentage));
            design.Percentage = 8;
            design.PercentageOf = "Facilities";
            design.CostCentre = "DesMan";
        }
    }

    /// <summary>
    /// A subsea development: the container of wells and manifolds (in its sub-project, and for their
    /// decommissioning in its decommissioning sub-project), with its umbilical and installation.
    /// </summary>
    public class SubseaComponent : QFieldDevComponent, IContainerComponent, IQDecommContainerComponent
    {
        private QCostValue _subComponentsCost;
        private QCostValue _decommSubComponentsCost;

        public SubseaComponent(string name, string id, QFieldDevProject project) : base(ComponentType.Subsea, name, id, project)
        {
            SubProject = new QFieldDevSubProject("Subsea equipment");
            DecommSubProject = new QFieldDevSubProject("Subsea decommissioning");
            AddProperty(new QValue("UmbilicalLength", QValueType.Real, CoreUnitCategoryID.Length), 5000.0).ChangeUnit(QUnitID.Kilometre);
            AddProperty(new QValue("NumberOfWells", QValueType.Integer), 0);

            AddLineItem(CostRoot, "Umbilical", "Umbilical", "Materials", Quantity("UmbilicalLength", QUnitID.Kilometre));
            // Its quantity comes from NumberOfWells, which CalculateMeOnly sets from the well
            // count before the base calculation runs.
            AddLineItem(CostRoot, "SubseaInstallation", "Subsea installation", "Installation", Quantity("NumberOfWells"));
            // An Imported item takes no rate-based quantity here; CalculateMeOnly assigns its
            // CostValue from the sub-components' capex.
            _subComponentsCost = CostRoot.AddLineItem(new QCostValue("SubComponents", "Subsea equipment", QCostValue.QCostValueType.Imported));
            _subComponentsCost.CostCentre = "Equipment";
            // Added to the decommissioning cost root reached through the IQDecommCostEngine
            // interface, so it is kept apart from the capex line items.
            _decommSubComponentsCost = ((IQDecommCostEngine)this).RootCostValue.AddLineItem(new QCostValue("DecommSubComponents", "Subsea equipment removal", QCostValue.QCostValueType.Imported));
            _decommSubComponentsCost.CostCentre = "Installation";
        }

        /// <summary>
        /// Maps a persisted sub type to its class; an unknown type gives null, so callers must
        /// check the result. New sub-components are tied to this component's Project.
        /// </summary>
        public QFieldDevSubComponent CreateSubComponent(int subComponentType, string name)
        {
            switch (subComponentType)
            {
                case SubseaWell.SubType:
                    return new SubseaWell(name, Project);
                case SubseaManifold.SubType:
                    return new SubseaManifold(name, Project);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Drops persisted proxies of any sub type other than the two CreateSubComponent can build;
        /// a sub-project or proxy list that is null is skipped.
        /// </summary>
        public void RemoveInvalidSubComponentProxies()
        {
            foreach (QFieldDevSubProject subProject in new[] { SubProject, DecommSubProject })
            {
                if (subProject != null && subProject.PersisterComponentValueList != null)
                {
                    subProject.PersisterComponentValueList.RemoveAll(proxy => proxy.SubComponentType != SubseaWell.SubType && proxy.SubComponentType != SubseaManifold.SubType);
                }
            }
        }

        /// <summary>
        /// The components of a sub-project; none where a file gave none.
        /// </summary>
        private static QFieldDevComponent[] Components(QFieldDevSubProject subProject)
        {
            return subProject != null ? subProject.Components : new QFieldDevComponent[0];
        }

        /// <summary>
        /// Calculates the sub-components first: their costs and the number of wells feed the container's.
        /// </summary>
        public override void CalculateMeOnly()
        {
            // Wells are counted only in SubProject, as SubseaWell instances: three wells and one
            // manifold set NumberOfWells to 3, and the capex line gets the sum of all four
            // CapexCost values.
            int wells = 0;
            double capex = 0;
            foreach (QFieldDevComponent subComponent in Components(SubProject))
            {
                subComponent.CalculateMeOnly();
                capex += subComponent.CapexCost;
                wells += subComponent is SubseaWell ? 1 : 0;
            }
            double decomm = 0;
            foreach (QFieldDevComponent subComponent in Components(DecommSubProject))
            {
                subComponent.CalculateMeOnly();
                decomm += subComponent.DecommCost;
            }
            // A locked value is left as the user set it, so the installation quantity follows the
            // user's value rather than the count.
            if (!Property("NumberOfWells").IsLocked)
            {
                Property("NumberOfWells").SetValue(wells);
            }
            _subComponentsCost.CostValue = capex;
            _decommSubComponentsCost.CostValue = decomm;
            // Runs last so that the line items read the counts and imported costs written above.
            base.CalculateMeOnly();
        }
    }

    /// <summary>
    /// A subsea well, with its tree.
    /// </summary>
    public class SubseaWell : QFieldDevSubComponent
    {
        /// <summary>
        /// Identifies the sub type in persisted proxies and in CreateSubComponent; it must stay
        /// distinct from SubseaManifold.SubType.
        /// </summary>
        public const int SubType = 1;

        public SubseaWell(string name, QFieldDevProject project) : base(ComponentType.Subsea, SubType, name, project)
        {
            AddProperty(new QValue("WellDepth", QValueType.Real, CoreUnitCategoryID.Length), 3000.0);
            // The quantity is fixed at 1, so each well costs one tree.
            AddLineItem(CostRoot, "Tree", "Subsea tree", "Equipment", () => 1);
        }
    }

    /// <summary>
    /// A subsea manifold.
    /// </summary>
    public class SubseaManifold : QFieldDevSubComponent
    {
        public const int SubType = 2;

        public SubseaManifold(string name, QFieldDevProject project) : base(ComponentType.Subsea, SubType, name, project)
        {
            AddProperty(new QValue("Slots", QValueType.Integer), 4);
            // The quantity is fixed at 1, one manifold per component, whatever the number of
            // slots.
            AddLineItem(CostRoot, "Manifold", "Manifold", "Fabrication", () => 1);
        }
    }

    /// <summary>
    /// An onshore LNG regasification plant: vaporisers and their construction by capacity.
    /// </summary>
    public class RegasificationComponent : QFieldDevComponent
    {
        public RegasificationComponent(string name, string id, QFieldDevProject project) : base(ComponentType.REGASIFICATION, name, id, project)
        {
            AddProperty(new QValue("Capacity", QValueType.Real), 500.0);
            AddLineItem(CostRoot, "Vaporisers", "Vaporisers", "Equipment", Quantity("Capacity"));
            AddLineItem(CostRoot, "RegasConstruction", "Construction", "Construction", Quantity("Capacity"));
        }

        /// <summary>
        /// Returning false marks the plant as onshore.
        /// </summary>
        public override bool IsOffshore
        {
            get { return false; }
        }
    }

    /// <summary>
    /// An onshore LNG storage tank: steel and construction by volume.
    /// </summary>
    public class LngTankComponent : QFieldDevComponent
    {
        public LngTankComponent(string name, string id, QFieldDevProject project) : base(ComponentType.LNG_TANK, name, id, project)
        {
            AddProperty(new QValue("TankVolume", QValueType.Real), 160000.0);
            AddLineItem(CostRoot, "TankSteel", "Tank steel", "Materials", Quantity("TankVolume"));
            AddLineItem(CostRoot, "TankConstruction", "Construction", "Construction", Quantity("TankVolume"));
        }

        /// <summary>
        /// Returning false marks the tank as onshore, like the regasification plant.
        /// </summary>
        public override bool IsOffshore
        {
            get { return false; }
        }
    }
}
