// Namespaces that the sources import and that hold nothing in this library.
namespace RalnoTo.Common.Persistence.Store { }
namespace RalnoTo.Questor.Core.CoreUnitDatabase { }
namespace RalnoTo.Questor.Core.Persistence { }
namespace RalnoTo.Questor.Core.XmlPersistence { }
namespace RalnoTo.Questor.Domain.API.Persistence { }
namespace RalnoTo.Questor.Domain.API.Project { }
namespace RalnoTo.Questor.Domain.API.WorkFlows { }
namespace RalnoTo.Questor.Domain.Component.Licensing { }
namespace RalnoTo.Questor.Domain.Components { }
namespace RalnoTo.Questor.Domain.Lineup.Base { }
