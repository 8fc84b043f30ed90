using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LorlaVel.VSF.Entities
{
    /// <summary>
    /// Base of every mapped entity. Values of named properties that the entity's class does not
    /// declare (queue columns such as QueueEntryStatus) are kept here; they stay local and do not
    /// travel with the entity over the service.
    /// </summary>
    [DataContract(Namespace = "urn:lorlavel:orderprocessing")]
    public abstract class EntityBase
    {
        // Created on first use: the service serializer does not run constructors.
        private Dictionary<string, object> _extraProperties;

        internal Dictionary<string, object> ExtraProperties
        {
            get { return _extraProperties ?? (_extraProperties = new Dictionary<string, object>()); }
        }
    }
}
