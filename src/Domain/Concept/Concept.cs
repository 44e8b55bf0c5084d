// Declarations until issue 4 fills them (the model).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Concept
{
    public class ConceptDetails { }

    public interface IConcept
    {
        QFieldDevProject CreateProject();
    }

    public class ConceptSelectorManager
    {
        public ConceptSelectorManager(ProductionProfile profile, RalnoTo.Questor.DataAccess.JetProjDefDBReader projectDefaults) { }
        public IConcept Get(ConceptDetails concept) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }
}
