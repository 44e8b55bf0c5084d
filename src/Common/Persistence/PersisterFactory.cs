/*
 * Maps a persistence mechanism to a new persister. Xml is the only case, and any other value
 * throws ArgumentOutOfRangeException.
 */
using System;

namespace RalnoTo.Common.Persistence
{
    public static class PersisterFactory
    {
        public static IPersister GetPersister(EPersistenceMechanism mechanism)
        {
            switch (mechanism)
            {
                case EPersistenceMechanism.Xml:
                    return new XmlPersister();
                default:
                    throw new ArgumentOutOfRangeException("mechanism");
            }
        }
    }
}
