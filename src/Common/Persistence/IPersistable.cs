using System;

namespace RalnoTo.Common.Persistence
{
    /// <summary>
    /// Marks a class whose public properties the persisters may write and read back.
    /// </summary>
    public interface IPersistable
    {
    }

    public enum EPersistenceMechanism
    {
        Xml
    }

    /// <summary>
    /// Writes a persistable object to a location and builds it back from one.
    /// </summary>
    public interface IPersister
    {
        void Write(IPersistable persistable, ILocation location);
        object Read(ILocation location, Type type);
    }
}
