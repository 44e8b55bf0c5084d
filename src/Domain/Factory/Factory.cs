// Declarations until issue 4 fills them (the model).
using System;
using System.Collections.Generic;
using RalnoTo.Questor.Core;
using RalnoTo.Questor.Domain.Component;
using RalnoTo.Questor.Domain.Project;

namespace RalnoTo.Questor.Domain.Factory
{
    public class ComponentCreator
    {
        private static readonly ComponentCreator _instance = new ComponentCreator();
        public static ComponentCreator Instance() { return _instance; }
        public QFieldDevComponent Create(ComponentType type, string name, QFieldDevProject project, object componentSpecific) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
        public QFieldDevComponent Create(ComponentType type, string name, string id, QFieldDevProject project, SpecificType specificType) { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }

    public class ProductionProfileFactory
    {
        public ProductionProfileFactory() { }
        public ProductionProfile Create() { throw new System.NotImplementedException("Filled by issue 4 (the model)."); }
    }
}
