/*
 * Builds a QFieldDevProject from a saved XML stream by walking it with forward-only XmlReader
 * instances. ReadProject finds the Project element and rejects the file if its version check
 * fails. It then hands each known child element to a reader method through XmlReader.ReadSubtree,
 * so each method sees only its own element, and closing that subtree leaves the parent reader on
 * the element's end tag. Components are created through ComponentCreator or a parent container and
 * filled by ReadComponentData, which recurses into sub-projects; properties go through
 * ReadProperties and ReadQValue, and cost values go into deferred proxy lists. Link IDs are kept
 * as strings while reading and are turned into links by SetReferences once a whole project or
 * sub-project is loaded, after which ReadProject recalculates and applies the deferred cost
 * values.
 */
namespace RalnoTo.Questor.Domain.Persistence;

using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;



using Component;

using Core;
using Core.Application;

using Factory;

using Project;
using Component.ProjectCosts;

using System;

using System.Linq;



/// <summary>
/// Holds no state besides the cached culture; each reader method receives the XmlReader and the
/// object it fills, so nested elements are handled by nested calls that share nothing else.
/// </summary>
internal static class QProjectReader2
{
    /// <summary>
    /// Used for numeric text so that a value such as "1.5" parses the same on machines whose
    /// culture uses a comma as the decimal separator.
    /// </summary>
    private static readonly CultureInfo _InvariantCulture = CultureInfo.InvariantCulture;



    /// <summary>
    /// Returns null when the stream has no Project element; otherwise returns a linked and
    /// recalculated project. Exceptions from the version check, from XmlReader on malformed XML,
    /// and from element readers that do not catch their own errors reach the caller.
    /// </summary>
    public static QFieldDevProject ReadProject(Stream InputStream) {
        QFieldDevProject Project = null;
        // Comments, processing instructions and whitespace-only text are dropped, so the loops
        // below only meet elements, text and end elements.
        var Settings = new XmlReaderSettings();
        Settings.IgnoreComments = true;
        Settings.IgnoreProcessingInstructions = true;
        Settings.IgnoreWhitespace = true;
        var ProjectElementXml = XmlReader.Create(InputStream, Settings);
        bool NodeRead;

        // Skips the XML declaration and anything before the first element named Project; if there
        // is none, Read eventually returns false and NodeRead stays false.
        do {
            NodeRead = ProjectElementXml.Read();
        }
        while (NodeRead && (ProjectElementXml.NodeType != XmlNodeType.Element
                                     || ProjectElementXml.Name != "Project")); // goto Projects


        if (NodeRead)   // A Project element was found.
        {
            // The check runs before any project object is built, so a rejected file leaves nothing
            // half-loaded; the exception carries the current project file name from DomainManager
            // and the file's major and minor version.
            string ProjectVersion = ProjectElementXml.GetAttribute("Version");
            string ApplicationVersion = ApplicationInfo.VersionText;
            if (QFieldDevProject.CompareVersions(ProjectVersion, ApplicationVersion) == VersionComparison.OlderVersion) {
                var errorMsg = "Projects cannot be opened by versions older than that which they were saved in." + Environment.NewLine;
                errorMsg += "This project was saved in version " + ProjectVersion + " so cannot be opened in version " + ApplicationVersion + ".";
                throw new UnsupportedProjectFileFormatException(errorMsg, DomainManager.Instance().ProjectFilename, 
                                                                QFieldDevProject.GetMajorVersion(ProjectVersion), QFieldDevProject.GetMinorVersion(ProjectVersion));
            }

            // The subtree reader starts before the Project element, so its first Read returns the
            // Project element itself; the switch ignores that name and the loop carries on into
            // its children.
            var ProjectXml = ProjectElementXml.ReadSubtree();
            Project = new QFieldDevProject();
            Project.PersisterComponentValueList = new List<QfdcPersisterProxy>();
            // Only the listed names open a subtree; other elements are stepped into, so a listed
            // name found inside an unlisted element is still dispatched. Each handled case closes
            // its subtree, which leaves ProjectXml on that element's end tag so the next Read
            // reaches the following sibling.
            do {
                NodeRead = ProjectXml.Read();
                if (ProjectXml.NodeType == XmlNodeType.Element) {
                    switch (ProjectXml.Name) {
                    case "TopLeft":
                        // Keeps the element's text as a plain string, without conversion.
                        Project.TopLeft = ProjectXml.ReadString();
                        break;
                    case "FieldLevel":   // Old Problems for this element must increment the Major/Minor version numbers of DomainManager.cs:ProjectHeader
                        // A fresh profile replaces any earlier one, and RefreshFieldLevelDefaults
                        // is called only after the saved properties have been applied to it.
                        Project.FieldDevProfile = new ProductionProfile();
                        var FieldLevelElementXml = ProjectXml.ReadSubtree();
                        ReadFieldLevel(Project.FieldDevProfile, FieldLevelElementXml);
                        FieldLevelElementXml.Close();
                        Project.FieldDevProfile.RefreshFieldLevelDefaults();
                        // Any exception from Recalculate is discarded, so a profile whose saved
                        // values cannot be recalculated still loads with what was read.
                        try {
                            Project.FieldDevProfile.Recalculate();
                        }
                        catch { }
                        break;

                    case "Components":
                        var ComponentListElementXml = ProjectXml.ReadSubtree();
                        ReadComponents(Project, ComponentListElementXml);
                        ComponentListElementXml.Close();
                        break;

                    case "OwnersCost":
                        // Built with the project as its owner before its properties are read into
                        // it.
                        Project.OwnersCost = new OwnersCost(Project);
                        var OwnersCostElementXml = ProjectXml.ReadSubtree();
                        ReadOwnersCost(Project.OwnersCost, OwnersCostElementXml);
                        OwnersCostElementXml.Close();
                        break;

                    case "ProjectCost":
                        // The two delegates are bound to this project's total CAPEX and
                        // decommissioning cost methods, so ProjectCosts can ask for those totals
                        // later rather than receiving fixed numbers now.
                        Project.ProjectCost = new ProjectCosts(new Func<double>(Project.GetTotalCapexCosts), new Func<double>(Project.GetTotalDecommCosts));
                        var ProjectCostsElementXml = ProjectXml.ReadSubtree();
                        ReadProjectCosts(Project.ProjectCost, ProjectCostsElementXml);
                        ProjectCostsElementXml.Close();
                        break;

                    case "Contingency":
                        Project.Contingency = new Contingency();
                        var ContingencyXml = ProjectXml.ReadSubtree();
                        ReadContingency(Project.Contingency, ContingencyXml);
                        ContingencyXml.Close();
                        // Called after ReadContingency, so it works from the properties just
                        // loaded.
                        Project.Contingency.SetDefaultsFromProperties();
                        break;

                    case "Opex":
                        // Opex, Ipp and GhgEmissions share one OpexStore format and reader; each
                        // store is assigned to the project only after its whole element has been
                        // read.
                        var Opex = new OpexStore();
                        var OpexElementXml = ProjectXml.ReadSubtree();
                        ReadOpex(Opex, OpexElementXml);
                        OpexElementXml.Close();
                        Project.Opex = Opex;
                        break;

                    case "Ipp":
                        var Ipp = new OpexStore();
                        var IppElementXml = ProjectXml.ReadSubtree();
                        ReadOpex(Ipp, IppElementXml);
                        IppElementXml.Close();
                        Project.InvestmentProfile = Ipp;
                        break;

                    case "GhgEmissions":
                        var GhgEmissions = new OpexStore();
                        var GhgEmissionsElementXml = ProjectXml.ReadSubtree();
                        ReadOpex(GhgEmissions, GhgEmissionsElementXml);
                        GhgEmissionsElementXml.Close();
                        Project.GhgEmissions = GhgEmissions;
                        break;
                    }
                }
            }
            while (NodeRead);

            // Runs after the loop because a link may name a component that appears later in the
            // file, so every component must exist before IDs are resolved.
            SetReferences(Project);
            // A file without a Contingency element still yields a project with one, built from
            // Contingency.Default.
            if (Project.Contingency == null) {
                Project.Contingency = new Contingency(Contingency.Default);
            }
            Project.CalculateAll();

            // The cost values that ReadComponentData stored in the deferred lists are not applied
            // while reading; they are applied here, after CalculateAll has run over the fully
            // linked project.
            foreach (var component in Project.Components) {
                component.ApplyDeferredCostValues();
            }

            // Called last, once links, calculation and deferred values are done.
            Project.ClearPersistenceCollection();
        }

        return Project;
    }


    /// <summary>
    /// Initializes ProjectCostsDefaultsManager.Instance and empties both cost lists before reading,
    /// so items in the file replace existing ones rather than adding to them.
    /// </summary>
    private static void ReadProjectCosts(ProjectCosts costs, XmlReader reader) {
        ProjectCostsDefaultsManager.Instance.Initialize();
        costs.PreSanctionCosts.Clear();
        costs.PostSanctionCosts.Clear();

        // A fresh subtree reader is in the None state; this Read moves it onto the ProjectCost
        // element, so the loop starts at its children. AdjustToDefaults runs only on this path,
        // after all children have been read.
        if (reader.NodeType == XmlNodeType.None) {
            reader.Read();

            bool NodeRead;
            do {
                NodeRead = reader.Read();
                if (reader.NodeType == XmlNodeType.Element) {
                    // The subtree is opened for every child element and closed after the switch,
                    // so unknown children are skipped whole, together with their descendants.
                    var readerOfCosts = reader.ReadSubtree();
                    switch (reader.Name) { 
                    case "Properties": ReadProperties(costs.Properties, null, readerOfCosts); break;
                    case "PreSanctionCosts": ReadCostItemCollection(costs, ProjectCostType.PreSanction, readerOfCosts); break;
                    case "PostSanctionCosts": ReadCostItemCollection(costs, ProjectCostType.PostSanction, readerOfCosts); break;
                    }
                    readerOfCosts.Close();
                }
            }
            while (NodeRead);

            costs.AdjustToDefaults();
        }
    }

    /// <summary>
    /// Fills the list chosen by type; each ProjectCostItem child becomes one item, and other
    /// children are skipped whole because their subtree is closed unread.
    /// </summary>
    private static void ReadCostItemCollection(ProjectCosts costs, ProjectCostType type, XmlReader reader) {
        if (reader.NodeType == XmlNodeType.None) {
            reader.Read();

            bool NodeRead;
            do {
                NodeRead = reader.Read();
                if (reader.NodeType == XmlNodeType.Element) {
                    var readerOfCosts = reader.ReadSubtree();
                    if (reader.Name == "ProjectCostItem") {
                        // The item is created with its owning costs and its type before its
                        // properties are read.
                        var costItem = new ProjectCostItem(costs, type);
                        // Skip over the ProjectCostItem element.
                        readerOfCosts.Read();
                        // Skip over the Properties element.
                        readerOfCosts.Read();
                        // Read from the properties element.
                        ReadProperties(costItem.Properties, null, readerOfCosts);

                        // Properties are corrected with the owning costs' currency conversion
                        // factor before the item is added, so every item added here has been
                        // corrected.
                        ProjectCostItem.CorrectProperties(costItem.Properties, type, costs.CurrencyConversionFactor);

                        if (type == ProjectCostType.PreSanction) {
                            costs.PreSanctionCosts.Add(costItem);
                        } else {
                            costs.PostSanctionCosts.Add(costItem);
                        }
                    }
                    readerOfCosts.Close();
                }
            }
            while (NodeRead);
        }
    }

    /// <summary>
    /// Applies a Properties child to the contingency; other children are skipped whole because each
    /// subtree is closed without being read.
    /// </summary>
    private static void ReadContingency(Contingency contingency, XmlReader contingencyElementXml) {
        if(contingencyElementXml.NodeType == XmlNodeType.None) {
            contingencyElementXml.Read();
        }
        bool NodeRead;
        do {
            NodeRead = contingencyElementXml.Read();
            if(contingencyElementXml.NodeType == XmlNodeType.Element) {
                var PropertiesElementXml = contingencyElementXml.ReadSubtree();
                if(contingencyElementXml.Name == "Properties") // goto Contingency.Properties
                {
                    ReadProperties(contingency.Properties, null, PropertiesElementXml);
                }
                PropertiesElementXml.Close();
            }
        }
        while(NodeRead);
    }
    /// <summary>
    /// Same Properties-only walk as ReadContingency.
    /// </summary>
    private static void ReadOwnersCost(OwnersCost ownersCost, XmlReader OwnersCostElementXml)
    {
        if (OwnersCostElementXml.NodeType == XmlNodeType.None)
        {
            OwnersCostElementXml.Read();
        }
        bool NodeRead;
        do
        {
            NodeRead = OwnersCostElementXml.Read();
            if (OwnersCostElementXml.NodeType == XmlNodeType.Element)
            {
                var PropertiesElementXml = OwnersCostElementXml.ReadSubtree();
                if (OwnersCostElementXml.Name == "Properties") // goto OwnersCost.Properties
                {
                    ReadProperties(ownersCost.Properties, null, PropertiesElementXml);
                }
                PropertiesElementXml.Close();
            }
        }
        while (NodeRead);

        // The IsEnabled value produced by the loaded properties is handed to
        // SetDefaultIsOwnersCostEnabled.
        ownersCost.SetDefaultIsOwnersCostEnabled(ownersCost.IsEnabled);
    }
    /// <summary>
    /// The profile is also offered as the provider for missing properties; the as cast gives null
    /// when it does not implement IVersionCompatibilityMissingQValue, and ReadQValue then skips
    /// unknown names.
    /// </summary>
    public static void ReadFieldLevel(ProductionProfile Profile, XmlReader FieldLevelElementXml) {
        if(FieldLevelElementXml.NodeType == XmlNodeType.None) {
            FieldLevelElementXml.Read();
        }
        bool NodeRead;
        do {
            NodeRead = FieldLevelElementXml.Read();
            if(FieldLevelElementXml.NodeType == XmlNodeType.Element) {
                var PropertiesElementXml = FieldLevelElementXml.ReadSubtree();
                if(FieldLevelElementXml.Name == "Properties") // goto ProductionProfile.Properties
                {
                    ReadProperties(Profile.Properties, Profile as IVersionCompatibilityMissingQValue, PropertiesElementXml);
                }
                PropertiesElementXml.Close();
            }
        }
        while(NodeRead);
    }

    /// <summary>
    /// Each OpexValue child becomes one entry; its subtree starts before the element, which
    /// ReadOpexValue relies on for its first Read.
    /// </summary>
    private static void ReadOpex(OpexStore opex, XmlReader OpexElementXml) {
        if(OpexElementXml.NodeType == XmlNodeType.None) {
            OpexElementXml.Read();
        }
        bool NodeRead;
        do {
            NodeRead = OpexElementXml.Read();
            if(OpexElementXml.NodeType == XmlNodeType.Element) {
                var OpexValueElementXml = OpexElementXml.ReadSubtree();
                if(OpexElementXml.Name == "OpexValue") // goto Project.Opex.OpexValue
                {
                    ReadOpexValue(opex, OpexValueElementXml);
                }
                OpexValueElementXml.Close();
            }
        }
        while(NodeRead);
    }

    /// <summary>
    /// Expects a fresh subtree, so the first Read lands on the OpexValue element itself. Type is
    /// required and numeric: int.Parse throws on a missing or non-numeric value, and nothing on
    /// this path catches it, so the exception ends ReadProject.
    /// </summary>
    private static void ReadOpexValue(OpexStore opex, XmlReader OpexValueElementXml) {
        bool NodeRead = OpexValueElementXml.Read();
        if(NodeRead) {
            if(OpexValueElementXml.NodeType == XmlNodeType.Element) {
                if(OpexValueElementXml.Name == "OpexValue") {
                    var opexType = int.Parse(OpexValueElementXml.GetAttribute("Type"));
                    var opexYearlyStr = OpexValueElementXml.GetAttribute("Yearly");
                    // Only the text "1" means yearly; a missing attribute or any other text, such
                    // as "true", gives false.
                    var opexIsYearly = opexYearlyStr != null ? (opexYearlyStr == "1") : false;
                    var opexValue = new OpexValue((QValueType)opexType, opexIsYearly);
                    // Reads the rest of the subtree; the value is added to the store only after
                    // its Properties and UserComment children have been applied.
                    do {
                        NodeRead = OpexValueElementXml.Read();
                        if (OpexValueElementXml.NodeType == XmlNodeType.Element) {
                            var ChildElementSubTree = OpexValueElementXml.ReadSubtree();
                            switch (OpexValueElementXml.Name) {
                                case "Properties": ReadProperties(opexValue.Properties, null, ChildElementSubTree); break;
                                case "UserComment":
                                    var subTree = OpexValueElementXml.ReadSubtree();
                                    UserComment comment = ReadUserComment(subTree);
                                    subTree.Close();
                                    opexValue.UserComment = comment;
                                    break;
                                default: break; //goto Project.OpexValue<end>
                            }
                            ChildElementSubTree.Close();
                        }
                    } while (NodeRead);

                    opex.Add(opexValue);
                }
            }
        }
    }

    /// <summary>
    /// Components whose creation returns null are left out, and reading continues with the next
    /// Component element.
    /// </summary>
    private static void ReadComponents(QFieldDevProject Project, XmlReader ComponentListElementXml) {
        if(ComponentListElementXml.NodeType == XmlNodeType.None) {
            ComponentListElementXml.Read();
        }
        bool NodeRead;
        do {
            NodeRead = ComponentListElementXml.Read();
            if(ComponentListElementXml.NodeType == XmlNodeType.Element) {
                var ComponentElementXml = ComponentListElementXml.ReadSubtree();
                if(ComponentListElementXml.Name == "Component") {
                    QFieldDevComponent Component = CreateComponent(Project, ComponentElementXml);
                    if(Component != null) {
                        Project.AddComponent(Component);
                    }
                }
                ComponentElementXml.Close();
            }
        }
        while(NodeRead);
    }

    /// <summary>
    /// A missing Name attribute gives null. Any exception while parsing attributes, creating the
    /// component or reading its data is caught and also turns into null, so one bad component is
    /// dropped without stopping the load.
    /// </summary>
    public static QFieldDevComponent CreateComponent(QFieldDevProject Project, XmlReader ComponentElementXml) {
        QFieldDevComponent Component = null;

        bool found = true;
        if(ComponentElementXml.NodeType == XmlNodeType.None) {
            // Moves a fresh subtree onto its root; a reader already on an element is used as it
            // is.
            found = ComponentElementXml.Read();
        }
        if(found && ComponentElementXml.NodeType == XmlNodeType.Element) {
            if(ComponentElementXml.Name == "Component") {
                var componentName = ComponentElementXml.GetAttribute("Name");
                if(componentName != null) // goto Project.Component
                {
                    try {
                        // Absent attributes fall back to the Invalid values and an empty ID;
                        // present ones must parse, or the catch below drops the component.
                        var type = ReadAttribute(ComponentElementXml, "Type", ComponentType.Invalid);
                        var ID = ReadAttribute(ComponentElementXml, "ID", string.Empty);
                        var specificType = ReadAttribute(ComponentElementXml, "SpecificType", SpecificType.Invalid);
                        ReadAttribute(ComponentElementXml, "SubComponentType", 0); //for testing only now
                        Component = ComponentCreator.Instance().Create(type, componentName, ID, Project, specificType);
                        // A subtree of this element starts before it again, which is what
                        // ReadComponentData expects for its first Read.
                        var ComponentElementDataXml = ComponentElementXml.ReadSubtree();
                        ReadComponentData(Component, ComponentElementDataXml);
                        ComponentElementDataXml.Close();
                    }
                    catch(Exception) {
                        Component = null;
                    }
                }
            }
        }

        return Component;
    }

    /// <summary>
    /// The first Read must land on the Component element, so the reader has to be fresh, such as a
    /// new subtree. Each child element is handled once through its own subtree, and children that
    /// the component's type does not support are skipped whole.
    /// </summary>
    public static void ReadComponentData(QFieldDevComponent Component, XmlReader ComponentElementXml) {
        bool found = ComponentElementXml.Read();
        if(found && ComponentElementXml.NodeType == XmlNodeType.Element) {
            if(ComponentElementXml.Name == "Component") {
                bool NodeRead;
                do {
                    NodeRead = ComponentElementXml.Read();
                    if(ComponentElementXml.NodeType == XmlNodeType.Element) {
                        var ElementXml = ComponentElementXml.ReadSubtree();
                        switch(ComponentElementXml.Name) {
                            // Link lists hold component IDs as text; SetReferences turns the
                            // inbound IDs into links once all components of the project exist.
                            case "InboundLinks": Component.InboundLinkReferences = new List<string>(); ReadComponentLinks(Component.InboundLinkReferences, ElementXml); break;
                            case "OutboundLinks": Component.OutboundLinkReferences = new List<string>(); ReadComponentLinks(Component.OutboundLinkReferences, ElementXml); break;
                            case "Properties":
                                //assuming that properties are only in non decommissioning components
                                var engine = Component as IQTechnicalEngine;
                                // Components that are not technical engines ignore the element;
                                // the component is also offered as the provider for missing
                                // properties when it implements
                                // IVersionCompatibilityMissingQValue.
                                if(engine == null) {
                                    break;
                                }
                                ReadProperties(engine.Properties, Component as IVersionCompatibilityMissingQValue, ElementXml); break;
                            case "CostValues":
                                // Cost values are parsed into the deferred list, not applied;
                                // ReadProject applies them after CalculateAll.
                                if(!(Component is IQCostEngine)) {
                                    break;
                                }
                                ReadCostValues(Component.DeferredCostValues, ElementXml); break;
                            // Recurses: the sub-project's components are read with this same
                            // method.
                            case "SubProject": ReadSubProject(Component, ElementXml); break;
                            //decommissioning
                            case "DecommProperties":
                                // The decommissioning cases mirror the regular ones but check the
                                // decommissioning interfaces and fill separate lists.
                                var decommEngine = Component as IQDecommTechnicalEngine;
                                if(decommEngine == null) {
                                    break;
                                }
                                ReadProperties(decommEngine.Properties, Component as IVersionCompatibilityMissingQValue, ElementXml); break;
                            case "DecommCostValues":
                                if(!(Component is IQDecommCostEngine)) {
                                    break;
                                }
                                ReadCostValues(Component.DeferredDecommCostValues, ElementXml); break;
                            case "DecommDefaultCostValues":
                                if(!(Component is IQDecommDefaultCostEngine)) {
                                    break;
                                }
                                ReadCostValues(Component.DeferredDecommDefaultCostValues, ElementXml); break;
                            case "DecommSubProject": ReadDecommissioningSubProject(Component, ElementXml); break;
                            default: break; //goto Project.Component<end>
                        }
                        ElementXml.Close();
                    }
                }
                while(NodeRead);
            }
        }
    }

    /// <summary>
    /// The function reads properties from the xml reader and applies them to the given q properties.
    /// </summary>
    /// <param name="Properties"> The q properties whose values shall be applied to. </param>
    /// <param name="Compatibility"> An interface that can provide values where they are missing. This interface
    /// is used to provide compatibility when properties change from version to version. </param>
    /// <param name="PropertiesElementXml"> The xml reader that will read.</param>
    public static void ReadProperties(QProperties Properties, IVersionCompatibilityMissingQValue Compatibility, XmlReader PropertiesElementXml) {
        // A reader already on an element, as passed from ReadCostItemCollection, is used as it is;
        // the loop then runs to the end of that reader, so every QValue element it meets is
        // applied.
        if(PropertiesElementXml.NodeType == XmlNodeType.None) {
            PropertiesElementXml.Read();
        }
        bool NodeRead;
        do {
            NodeRead = PropertiesElementXml.Read();
            if(PropertiesElementXml.NodeType == XmlNodeType.Element) {
                var QValueElementXml = PropertiesElementXml.ReadSubtree();
                if(PropertiesElementXml.Name == "QValue") // goto Component.QValue
                {
                    ReadQValue(Properties, Compatibility, QValueElementXml);
                }
                QValueElementXml.Close();
            }
        }
        while(NodeRead);
    }


    /// <summary>
    /// Works on a fresh QValue subtree. Names not found in the properties and not supplied by the
    /// compatibility provider are ignored. The property is unlocked before anything is written, and
    /// the saved lock state is set only at the end, and only when the value was accepted.
    /// </summary>
    private static void ReadQValue(QProperties Properties, IVersionCompatibilityMissingQValue Compatibility, XmlReader QValueElementXml) {
        bool found = QValueElementXml.Read();
        if(found && QValueElementXml.NodeType == XmlNodeType.Element) {
            if(QValueElementXml.Name == "QValue") {
                var propName = QValueElementXml.GetAttribute("Name");
                if(propName != null) {
                    var property = Properties[propName];
                    if(property == null && Compatibility != null) {
                        property = Compatibility.ProvideMissingQValue(propName);
                    }
                    if(property != null) {
                        var valid = true; // default
                        property.IsLocked = false;

                        // Unit is a numeric ID, and the default value counts as no unit. The saved
                        // unit is applied only when the property's unit category allows it;
                        // otherwise the current unit stays.
                        var unitId = ReadAttribute(QValueElementXml, "Unit", default(QUnitID));
                        if (unitId != default(QUnitID))
                        {
                            var attribExists = false;
                            foreach (var unit in property.QUnitCategory.AllowedUnits)
                            {
                                if (unit.ID == unitId)
                                {
                                    attribExists = true;
                                    break;
                                }
                            }
                            if (attribExists)
                                property.ChangeUnit(unitId);
                        }

                        // Read now but applied only after the value has been written.
                        var isLocked = ReadAttribute(QValueElementXml, "Locked", false);

                        // Null="1" resets the value and skips the element text entirely.
                        var hasNullAttrib = ReadAttribute(QValueElementXml, "Null", false);
                        if (hasNullAttrib)
                        {
                            property.ResetToNull();
                        }
                        else
                        {
                            // Text content of the QValue; for arrays it is split by
                            // QProperties.StringToArrayList and converted to the property's
                            // element type.
                            var strData = QValueElementXml.ReadString();
                            if (strData != null)
                            {
                                // An array property of none of the four checked kinds gets no
                                // value from the text.
                                if (property.IsArray)
                                {
                                    var data = QProperties.StringToArrayList(strData);
                                    if (property.IsText)
                                    {
                                        var stringData = StringListToStringArray(data);
                                        property.Parse(stringData);
                                    }
                                    else if (property.IsReal)
                                    {
                                        var doubleData = StringListToDoubleArray(data);
                                        property.Parse(doubleData);
                                    }
                                    else if (property.IsInteger)
                                    {
                                        var intData = StringListToIntArray(data);
                                        property.Parse(intData);
                                    }
                                    else if (property.IsBoolean)
                                    {
                                        var boolData = StringListToBooleanArray(data);
                                        property.Parse(boolData);
                                    }
                                }
                                else
                                {
                                    // Is valid?
                                    if (property.IsEnum)
                                    {
                                        // Enum values are stored as numbers; a number that is not
                                        // a valid option marks the value invalid, so the property
                                        // keeps its current value.
                                        var val = Convert.ToInt32(strData, _InvariantCulture);
                                        if (!property.EnumOptions.IsValidOption(val))
                                            valid = false;
                                    }
                                    if (valid)
                                        property.Parse(strData, true); // do this even when valid (isEnum) to update to new display name
                                }
                            }
                        }
                        // When the value is invalid this block is skipped: the property stays
                        // unlocked from the step above and its user comment is not cleared.
                        if (valid)
                        {
                            property.IsLocked = isLocked;
                            property.UserComment = null;
                        }

                        // Scans the rest of the subtree, starting at the current node, for a
                        // UserComment element; one found there replaces the property's comment,
                        // even when the value was rejected.
                        do
                        {
                            if (QValueElementXml.NodeType == XmlNodeType.Element && QValueElementXml.Name == "UserComment")
                            {
                                var subTree = QValueElementXml.ReadSubtree();
                                UserComment comment = ReadUserComment(subTree);
                                subTree.Close();
                                IUserComment uc = property;
                                if (uc != null)
                                    uc.UserComment = comment;
                                // goto Component.QValue<end>
                            }
                        }
                        while (QValueElementXml.Read());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Expects a reader whose next node is the UserComment element and returns null otherwise.
    /// Author is null when the attribute is absent.
    /// </summary>
    private static UserComment ReadUserComment(XmlReader commentElementXml)
    {
        bool found = commentElementXml.Read();
        if (found && commentElementXml.NodeType == XmlNodeType.Element)
        {
            if (commentElementXml.Name == "UserComment")
            {
                var author = commentElementXml.GetAttribute("Author");
                DateTime lastMod;
                // LastMod is parsed with the invariant culture and round-trip kind, so a stored
                // UTC or local time keeps its kind; a missing or unparsable value falls back to
                // the current local time.
                if (!DateTime.TryParse(commentElementXml.GetAttribute("LastMod"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastMod))
                    lastMod = DateTime.Now;
                // An empty element gives an empty string as the comment text.
                string text = commentElementXml.ReadString();

                return new UserComment(author, lastMod, text);
            }
        }

        return null;
    }

    /// <summary>
    /// Empties the list first, so cost values in the file replace any already present; each
    /// QCostValue child adds one proxy.
    /// </summary>
    private static void ReadCostValues(List<QCostValueProxy> CostValueList, XmlReader CostValueListElementXml) {
        CostValueList.Clear();
        if(CostValueListElementXml.NodeType == XmlNodeType.None) {
            CostValueListElementXml.Read();
        }
        bool NodeRead;
        do {
            NodeRead = CostValueListElementXml.Read();
            if(CostValueListElementXml.NodeType == XmlNodeType.Element) {
                var CostValueElementXml = CostValueListElementXml.ReadSubtree();
                if(CostValueListElementXml.Name == "QCostValue") // goto Component.QCostValue
                {
                    var CostValue = new QCostValueProxy();
                    ReadQCostValue(CostValue, CostValueElementXml);
                    CostValueList.Add(CostValue);
                }
                CostValueElementXml.Close();
            }
        }
        while(NodeRead);
    }

    /// <summary>
    /// Fills the proxy from a fresh QCostValue subtree and requires a Name attribute. Lock flags
    /// follow the "1"/"0" rule of ReadAttribute and default to false. Some attribute names differ
    /// from the proxy members they fill: LineItemTitle fills DisplayName, QuantityUnitAbbr fills
    /// QuantityUnitOfMeasure and LockedTotal fills LockedTotalCost.
    /// </summary>
    private static void ReadQCostValue(QCostValueProxy Proxy, XmlReader CostValueElementXml) {
        bool found = CostValueElementXml.Read();
        if(found && CostValueElementXml.NodeType == XmlNodeType.Element) {
            if(CostValueElementXml.Name == "QCostValue") {
                var costValueName = CostValueElementXml.GetAttribute("Name");
                if(costValueName != null) {
                    Proxy.Name = costValueName;
                    Proxy.DisplayName = ReadAttribute(CostValueElementXml, "LineItemTitle", string.Empty);
                    Proxy.LockedQuantity = ReadAttribute(CostValueElementXml, "LockedQuantity", false);
                    Proxy.LockedProductivityTerrainFactor = ReadAttribute(CostValueElementXml, "LockedProductivityTerrainFactor", false);
                    Proxy.LockedManHoursPerUnit = ReadAttribute(CostValueElementXml, "LockedManHoursPerUnit", false);
                    Proxy.LockedManHourCostTerrainFactor = ReadAttribute(CostValueElementXml, "LockedManHourCostTerrainFactor", false);
                    Proxy.LockedUnitRatePerManHour = ReadAttribute(CostValueElementXml, "LockedUnitRatePerManHour", false);
                    Proxy.LockedTotalCost = ReadAttribute(CostValueElementXml, "LockedTotal", false);
                    Proxy.LockedUnitRate = ReadAttribute(CostValueElementXml, "LockedUnitRate", false);
                    Proxy.LockedCapexCost = ReadAttribute(CostValueElementXml, "LockedCapexCost", false);
                    Proxy.LockedCapexPc = ReadAttribute(CostValueElementXml, "LockedCapexPc", false);
                    Proxy.QuantityUnitOfMeasure = ReadAttribute(CostValueElementXml, "QuantityUnitAbbr", string.Empty);
                    Proxy.Unit = (int)ReadAttribute(CostValueElementXml, "Unit", default(QUnitID));
                    bool NodeRead;
                    // Child values are read as text and parsed with the invariant culture, so
                    // "1234.5" gives 1234.5 on any machine. A value that fails to parse throws,
                    // and the component being read is dropped by the catch of whichever Create
                    // method started the read.
                    do {
                        NodeRead = CostValueElementXml.Read();
                        if(CostValueElementXml.NodeType == XmlNodeType.Element) {
                            switch(CostValueElementXml.Name) {
                                case "Quantity": Proxy.Quantity = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture); break; //goto QCostValue.Quantity<end>
                                case "ProductivityTerrainFactor":
                                    Proxy.ProductivityTerrainFactor = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture);
                                    break;
                                case "ManHoursPerUnit":
                                    Proxy.ManHoursPerUnit = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture);
                                    break;
                                case "ManHours": Proxy.ManHours = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture); break;
                                case "ManHourCostTerrainFactor":
                                    Proxy.ManHourCostTerrainFactor = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture);
                                    break;
                                case "UnitRatePerManHour":
                                    Proxy.UnitRatePerManHour = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture);
                                    break;
                                case "UnitRate": Proxy.UnitRate = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture); break;
                                case "CapexCost": Proxy.CapexCost = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture); break;
                                case "CapexPc": Proxy.CapexPc = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture); break;
                                // The Total element fills Proxy.Cost.
                                case "Total": Proxy.Cost = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture); break;
                                case "Percentage": Proxy.Percentage = double.Parse(CostValueElementXml.ReadString(), _InvariantCulture); break;
                                // A comment gets its own subtree, so ReadCostValueComment sees
                                // only this element.
                                case "ElementCostValueComment":
                                    var commentXml = CostValueElementXml.ReadSubtree();
                                    ReadCostValueComment(Proxy.UserComments, commentXml);
                                    commentXml.Close();
                                    break;
                                default: break; //goto QCostValue.QCostValue<end>
                            }
                        }
                    }
                    while(NodeRead);
                }
            }
        }
    }

    /// <summary>
    /// Stores a comment only when the element's ID attribute parses as a
    /// CostValueUserCommentColumn; a missing ID becomes an empty string, which does not parse, so
    /// nothing is stored.
    /// </summary>
    private static void ReadCostValueComment(CostValueUserCommentDictionary userComments, XmlReader costValueCommentXml)
    {
        CostValueUserCommentColumn id;
        if (costValueCommentXml.Read()
            && costValueCommentXml.NodeType == XmlNodeType.Element
            && costValueCommentXml.Name == "ElementCostValueComment"
            && Enum.TryParse(ReadAttribute(costValueCommentXml, "ID", string.Empty), out id))
        {
            // The reader is on ElementCostValueComment, so ReadUserComment's first Read has to
            // reach a UserComment child.
            UserComment uc = ReadUserComment(costValueCommentXml);
            if (uc != null)
                userComments[id] = uc;
        }
    }

    /// <summary>
    /// Collects the text of every ComponentID child in document order; duplicates are kept.
    /// </summary>
    private static void ReadComponentLinks(List<string> LinkList, XmlReader LinkElementXml) {
        if(LinkElementXml.NodeType == XmlNodeType.None) {
            LinkElementXml.Read();
        }
        bool NodeRead;
        do {
            NodeRead = LinkElementXml.Read();
            if(LinkElementXml.NodeType == XmlNodeType.Element) {
                if(LinkElementXml.Name == "ComponentID") {
                    LinkList.Add(LinkElementXml.ReadString());
                }
            }
        }
        while(NodeRead);
    }

    /// <summary>
    /// Only container components read sub-projects; for other components the element is skipped.
    /// The sub-project is emptied first, and its links are resolved within the sub-project alone
    /// once all its components have been added.
    /// </summary>
    public static void ReadSubProject(QFieldDevComponent Component, XmlReader SubProjectElementXml) {
        if(Component is IContainerComponent) {
            Component.SubProject.Clear();
            if(SubProjectElementXml.NodeType == XmlNodeType.None) {
                SubProjectElementXml.Read();
            }
            bool NodeRead;
            do {
                NodeRead = SubProjectElementXml.Read();
                if(SubProjectElementXml.NodeType == XmlNodeType.Element) {
                    var ComponentElementXml = SubProjectElementXml.ReadSubtree();
                    if(SubProjectElementXml.Name == "Component") // goto Project[]
                    {
                        QFieldDevSubComponent subComponent = CreateSubComponent(Component, ComponentElementXml);
                        if(subComponent != null) //if was created successfully, add to parent and store in general dictionary Component.ComponentList
                        {
                            Component.SubProject.AddComponent(subComponent);
                        }
                    }
                    ComponentElementXml.Close();
                }
            }
            while(NodeRead);
            SetReferences(Component.SubProject);
        }
    }

    /// <summary>
    /// The parent container creates the object from the SubComponentType number and the name; the
    /// type, sub type, ID and specific type are then copied onto it before its data is read. Any
    /// exception yields null.
    /// </summary>
    public static QFieldDevSubComponent CreateSubComponent(QFieldDevComponent ParentComponent, XmlReader SubComponentElementXml) {
        QFieldDevSubComponent SubComponent = null;
        if(ParentComponent is IContainerComponent) {
            bool found = true; // default
            if(SubComponentElementXml.NodeType == XmlNodeType.None) {
                found = SubComponentElementXml.Read();
            }
            if(found && SubComponentElementXml.NodeType == XmlNodeType.Element) {
                if(SubComponentElementXml.Name == "Component") {
                    var componentName = SubComponentElementXml.GetAttribute("Name");
                    if(componentName != null) // goto ParentComponent.SubProject.Component
                    {
                        try {
                            var type = ReadAttribute(SubComponentElementXml, "Type", ComponentType.Invalid);
                            var ID = ReadAttribute(SubComponentElementXml, "ID", string.Empty);
                            var specificType = ReadAttribute(SubComponentElementXml, "SpecificType", SpecificType.Invalid);
                            var subComponentType = ReadAttribute(SubComponentElementXml, "SubComponentType", 0);
                            SubComponent = ((IContainerComponent)ParentComponent).CreateSubComponent(subComponentType, componentName);
                            if(SubComponent != null) {
                                SubComponent.ComponentType = type;
                                SubComponent.SubComponentSubType = subComponentType;
                                SubComponent.ID = ID;
                                SubComponent.SpecificType = specificType;
                                var ComponentElementDataXml = SubComponentElementXml.ReadSubtree();
                                ReadComponentData(SubComponent, ComponentElementDataXml);
                                ComponentElementDataXml.Close();
                            }
                        }
                        catch(Exception) {
                            SubComponent = null;
                        }
                    }
                }
            }
        }
        return SubComponent;
    }

    /// <summary>
    /// Same steps as CreateSubComponent, but the parent must be an IQDecommContainerComponent and
    /// creates the object through that interface.
    /// </summary>
    public static QFieldDevSubComponent CreateDecommSubComponent(QFieldDevComponent ParentComponent, XmlReader DecommSubComponentElementXml) {
        QFieldDevSubComponent DecommSubComponent = null;
        if(ParentComponent is IQDecommContainerComponent) {
            bool found = true; // default
            if(DecommSubComponentElementXml.NodeType == XmlNodeType.None) {
                found = DecommSubComponentElementXml.Read();
            }
            if(found && DecommSubComponentElementXml.NodeType == XmlNodeType.Element) {
                if(DecommSubComponentElementXml.Name == "Component") {
                    var componentName = DecommSubComponentElementXml.GetAttribute("Name");
                    if(componentName != null) // goto ParentComponent.SubProject.Component
                    {
                        try {
                            var type = ReadAttribute(DecommSubComponentElementXml, "Type", ComponentType.Invalid);
                            var ID = ReadAttribute(DecommSubComponentElementXml, "ID", string.Empty);
                            var specificType = ReadAttribute(DecommSubComponentElementXml, "SpecificType", SpecificType.Invalid);
                            var subComponentType = ReadAttribute(DecommSubComponentElementXml, "SubComponentType", 0);
                            DecommSubComponent = ((IQDecommContainerComponent)ParentComponent).CreateSubComponent(subComponentType, componentName);
                            if(DecommSubComponent != null) {
                                DecommSubComponent.ComponentType = type;
                                DecommSubComponent.ID = ID;
                                DecommSubComponent.SpecificType = specificType;
                                var ComponentElementDataXml = DecommSubComponentElementXml.ReadSubtree();
                                ReadComponentData(DecommSubComponent, ComponentElementDataXml);
                                ComponentElementDataXml.Close();
                            }
                        }
                        catch(Exception) {
                            DecommSubComponent = null;
                        }
                    }
                }
            }
        }
        return DecommSubComponent;
    }

    /// <summary>
    /// Decommissioning counterpart of ReadSubProject: fills DecommSubProject through
    /// CreateDecommSubComponent and resolves links within it.
    /// </summary>
    private static void ReadDecommissioningSubProject(QFieldDevComponent Component, XmlReader DecommSubProjectElementXml) {
        if(Component is IQDecommContainerComponent) {
            Component.DecommSubProject.Clear();
            if(DecommSubProjectElementXml.NodeType == XmlNodeType.None) {
                DecommSubProjectElementXml.Read();
            }
            bool NodeRead;
            do {
                NodeRead = DecommSubProjectElementXml.Read();
                if(DecommSubProjectElementXml.NodeType == XmlNodeType.Element) {
                    var ComponentElementXml = DecommSubProjectElementXml.ReadSubtree();
                    if(DecommSubProjectElementXml.Name == "Component") // goto Project[]
                    {
                        QFieldDevSubComponent subComponent = CreateDecommSubComponent(Component, ComponentElementXml);
                        if(subComponent != null) //if was created successfully, add to parent and store in general dictionary Component.ComponentList
                        {
                            Component.DecommSubProject.AddComponent(subComponent);
                        }
                    }
                    ComponentElementXml.Close();
                }
            }
            while(NodeRead);
            SetReferences(Component.DecommSubProject);
        }
    }

    /// <summary>
    /// Returns the default only when the attribute is absent; an empty attribute is returned as the
    /// empty string.
    /// </summary>
    private static string ReadAttribute(XmlReader Element, string AttributeName, string DefaultValue) {
        var ReturnValue = DefaultValue;
        var Value = Element.GetAttribute(AttributeName);
        if(Value != null) {
            ReturnValue = Value;
        }
        return ReturnValue;
    }

    /// <summary>
    /// Only "1" and "0" are recognised; anything else, such as "true", leaves the default.
    /// </summary>
    private static bool ReadAttribute(XmlReader Element, string AttributeName, bool DefaultValue) {
        var ReturnValue = DefaultValue;
        var Value = Element.GetAttribute(AttributeName);
        if(Value != null) {
            if(Value == "1") {
                ReturnValue = true;
            }
            else if(Value == "0") {
                ReturnValue = false;
            }
        }
        return ReturnValue;
    }

    /// <summary>
    /// An absent attribute gives the default; present text must be an integer, otherwise int.Parse
    /// throws.
    /// </summary>
    private static QUnitID ReadAttribute(XmlReader Element, string AttributeName, QUnitID DefaultValue) {
        QUnitID ReturnValue = DefaultValue;
        string Value = Element.GetAttribute(AttributeName);
        if(Value != null) {
            ReturnValue = (QUnitID)int.Parse(Value);
        }
        return ReturnValue;
    }

    private static int ReadAttribute(XmlReader Element, string AttributeName, int DefaultValue)
    {
        var ReturnValue = DefaultValue;
        var Value = Element.GetAttribute(AttributeName);
        if (Value != null)
        {
            ReturnValue = int.Parse(Value);
        }
        return ReturnValue;
    }

    /// <summary>
    /// Enum.Parse accepts a member name or a number and is case-sensitive here; an unknown name
    /// throws.
    /// </summary>
    private static ComponentType ReadAttribute(XmlReader Element, string AttributeName, ComponentType DefaultValue) {
        ComponentType ReturnValue = DefaultValue;
        string Value = Element.GetAttribute(AttributeName);
        if(Value != null) {
            ReturnValue = (ComponentType)Enum.Parse(typeof(ComponentType), Value);
        }
        return ReturnValue;
    }

    private static SpecificType ReadAttribute(XmlReader Element, string AttributeName, SpecificType DefaultValue) {
        SpecificType ReturnValue = DefaultValue;
        string Value = Element.GetAttribute(AttributeName);
        if(Value != null) {
            ReturnValue = (SpecificType)Enum.Parse(typeof(SpecificType), Value);
        }
        return ReturnValue;
    }

    /// <summary>
    /// Each element is converted with the invariant culture, so "2.5" gives 2.5.
    /// </summary>
    private static double[] StringListToDoubleArray(ArrayList StringList) {
        var ReturnList = new double[StringList.Count];
        for(int i = 0; i < StringList.Count; ++i) {
            ReturnList[i] = Convert.ToDouble(StringList[i], CultureInfo.InvariantCulture);
        }
        return ReturnList;
    }

    /// <summary>
    /// Convert.ToInt32 throws on text that is not an integer.
    /// </summary>
    private static int[] StringListToIntArray(ArrayList StringList) {
        var ReturnList = new int[StringList.Count];
        for(int i = 0; i < StringList.Count; ++i) {
            ReturnList[i] = Convert.ToInt32(StringList[i]);
        }
        return ReturnList;
    }

    private static string[] StringListToStringArray(ArrayList StringList) {
        var ReturnList = new string[StringList.Count];
        for(int i = 0; i < StringList.Count; ++i) {
            ReturnList[i] = StringList[i].ToString();
        }
        return ReturnList;
    }

    /// <summary>
    /// Convert.ToBoolean accepts "True" or "False" in any case; unlike the bool ReadAttribute, it
    /// does not accept "1" and "0" and throws on them.
    /// </summary>
    private static bool[] StringListToBooleanArray(ArrayList StringList) {
        var ReturnList = new bool[StringList.Count];
        for(int i = 0; i < StringList.Count; ++i) {
            ReturnList[i] = Convert.ToBoolean(StringList[i], CultureInfo.InvariantCulture);
        }
        return ReturnList;
    }


    /// <summary>
    /// Resolves each component's inbound ID list against the same project and creates a link from
    /// the component found to the one that listed it; outbound lists are not read here.
    /// </summary>
    private static void SetReferences(QProject project) {
        foreach(var Component in project.Components) {
            if(Component.InboundLinkReferences != null) {
                foreach(var InboundLinkComponentID in Component.InboundLinkReferences) {
                    var InboundLinkComponent = project.FindComponent(InboundLinkComponentID);
                    project.CreateLink(InboundLinkComponent, Component);
                }
            }
        }
    }
}
