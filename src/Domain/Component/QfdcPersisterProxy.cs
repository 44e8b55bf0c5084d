using System.Collections;
using System.Collections.Generic;
using RalnoTo.Common.Persistence;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Component
{
    /// <summary>
    /// A component as a version 8.2 project file holds it, before the component itself is built.
    /// </summary>
    public class QfdcPersisterProxy : IPersistable
    {
        public string Name { get; set; }
        public string ID { get; set; }
        public string ComponentType { get; set; }
        public string SpecificType { get; set; }
        public int SubComponentType { get; set; }
        public List<string> InboundLinkReferences { get; set; }
        public List<string> OutboundLinkReferences { get; set; }
        public bool Loading { get; set; }
        public int LoadingX { get; set; }
        public int LoadingY { get; set; }
        public QFieldDevSubProject SubProject { get; set; }
        public QFieldDevSubProject DecommSubProject { get; set; }

        /// <summary>
        /// The technical properties: QValueProxy by name.
        /// </summary>
        public Hashtable TechnicalProperties { get; set; }
        public Hashtable DecommTechnicalProperties { get; set; }

        /// <summary>
        /// The cost line items with a locked value: QCostValueProxy.
        /// </summary>
        public ArrayList PersistableCostValues { get; set; }
        public ArrayList PersistableDecommCostValues { get; set; }

        public void UpdateTechnicalProperties(IQTechnicalEngine engine)
        {
            if (TechnicalProperties != null)
            {
                engine.Properties.UpdateProperties(TechnicalProperties);
            }
        }

        public void UpdateDecommTechnicalProperties(IQDecommTechnicalEngine engine)
        {
            if (DecommTechnicalProperties != null)
            {
                engine.Properties.UpdateProperties(DecommTechnicalProperties);
            }
        }
    }
}
