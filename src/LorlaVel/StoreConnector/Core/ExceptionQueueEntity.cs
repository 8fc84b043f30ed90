/*
 * Plain data holder for one exception-queue entry: the entity kind, a type, a failure code,
 * numeric and string identifiers, a title and detail text, and a queue entry id. Both constructors
 * end in the nine-argument one, which copies each argument into its private field. Each public
 * property reads or writes its field with no checks, so null strings and any integer values are
 * kept as given.
 */
using System;

namespace LorlaVel.StoreConnector.Core
{
    public class ExceptionQueueEntity
    {
        #region Enum Elements

        /// <summary>
        /// Unknown is 0, so an unassigned field of this enum reads as Unknown.
        /// </summary>
        public enum ExceptionEntity
        {
            Unknown = 0,
            Customer = 1,
            Product = 2,
            SalesTransaction = 3,
            FulfillmentTransaction = 4,
            InventoryTransaction = 5,
            ReasonCode = 6,
            ShippingCarrier = 7,
            ShippingService = 8
        }

        /// <summary>
        /// Values are explicit. Unknown is 0, the default for an unassigned field of this enum.
        /// </summary>
        public enum ExceptionType
        {
            Unknown = 0,
            InQueue = 1,
            DirectorEntity = 2,
            OutQueue = 3,
            LocalEntity = 4
        }

        /// <summary>
        /// Reason for the failure; a load or save against LorlaVel, or a save on the local side.
        /// </summary>
        public enum FailureCode
        {
            Unknown = 0,
            LorlaVelLoadFailure = 1,
            LorlaVelSaveFailure = 2,
            LocalSaveFailure = 3
        }

        #endregion

        /// <summary>
        /// Each field below backs exactly one public property of the same name.
        /// </summary>
        private ExceptionEntity _entity;
        private ExceptionType _type;
        private FailureCode _code;
        private int _entityId;
        private string _externalId;
        private string _businessKey;
        private string _title;
        private string _detail;
        /// <summary>
        /// Stays 0 when the eight-argument constructor is used; only the nine-argument constructor
        /// or the QueueEntryId setter gives it another value.
        /// </summary>
        private int _queueEntryId;

        /// <summary>
        /// Chains to the full constructor with queueEntryId 0, so an entry built here reports
        /// QueueEntryId == 0 until the property is set.
        /// </summary>
        public ExceptionQueueEntity(ExceptionEntity entity, ExceptionType type, FailureCode code, int entityId, string externalId, string businessKey, string title, string detail)
            : this(entity, type, code, entityId, externalId, businessKey, title, detail, 0)
        {
        }

        /// <summary>
        /// Assigns all nine arguments in parameter order with no validation, so null or empty
        /// strings and zero or negative ids are stored unchanged.
        /// </summary>
        public ExceptionQueueEntity(ExceptionEntity entity, ExceptionType type, FailureCode code, int entityId, string externalId, string businessKey, string title, string detail, int queueEntryId)
        {
            _entity = entity;
            _type = type;
            _code = code;
            _entityId = entityId;
            _externalId = externalId;
            _businessKey = businessKey;
            _title = title;
            _detail = detail;
            _queueEntryId = queueEntryId;
        }

        public ExceptionEntity Entity
        {
            get { return _entity; }
            set { _entity = value; }
        }

        public ExceptionType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public FailureCode Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public int EntityId
        {
            get { return _entityId; }
            set { _entityId = value; }
        }

        public string ExternalId
        {
            get { return _externalId; }
            set { _externalId = value; }
        }

        public string BusinessKey
        {
            get { return _businessKey; }
            set { _businessKey = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Detail
        {
            get { return _detail; }
            set { _detail = value; }
        }

        public int QueueEntryId
        {
            get { return _queueEntryId; }
            set { _queueEntryId = value; }
        }
    }
}
