// Declarations until issue 7 fills them (projects of version 8.2).
using System.Collections;
using System.Collections.Generic;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Component
{
    public class QfdcPersisterProxy
    {
        public string Name { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public string ID { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public string ComponentType { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public string SpecificType { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public int SubComponentType { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public List<string> InboundLinkReferences { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public List<string> OutboundLinkReferences { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public bool Loading { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public int LoadingX { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public int LoadingY { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public QFieldDevSubProject SubProject { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public QFieldDevSubProject DecommSubProject { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public ArrayList PersistableCostValues { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public ArrayList PersistableDecommCostValues { get { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); } }
        public void UpdateTechnicalProperties(IQTechnicalEngine engine) { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); }
        public void UpdateDecommTechnicalProperties(IQDecommTechnicalEngine engine) { throw new System.NotImplementedException("Filled by issue 7 (projects of version 8.2)."); }
    }
}
