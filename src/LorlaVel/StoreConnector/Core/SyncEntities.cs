/*
 * Declares the sync enums and the event delegate types used by the engine, the events and the
 * monitor. SyncEntityDefinition keeps a static table of eight definitions, one for each sync
 * entity. Each entry has a sync type and fixed masks that allow both export and import, and both
 * replication and e-commerce masters. Lookups return these shared instances. Their chosen
 * Direction and Master start as None and are set by callers.
 */
using System;
using LorlaVel.VSF.DataStore;
using LorlaVel.VSF.OrderProcessing;
using LorlaVel.StoreConnector.Core;

namespace LorlaVel.StoreConnector.Core
{
    public enum EntityType { Product, Category, Department, Variant };
    public enum ExecutionResults { Complete, MoreWork, Error };
    /// <summary>
    /// Both equals Update and Delete combined numerically: 1 | 2 = 3.
    /// </summary>
    public enum SyncType { Update = 1, Delete = 2, Both = 3 };

    [Serializable()]
    public enum EngineEventType { Trace, Information, Warning, Error, Max };

    /// <summary>
    /// EngineMonitor's event and ProcessStateChangeEvent use this signature. EngineEventHandler
    /// pairs with EngineEventArgs in the same way.
    /// </summary>
    public delegate void ConnectorStateChangeHandler(object sender, ConnectorStateChangeEventArgs args);
    public delegate void EngineEventHandler(object sender, EngineEventArgs args);

    public class SyncEntityDefinition
    {
        public delegate int EntityExportHandler(SyncMaster master);
        public delegate int EntityImportHandler(SyncMaster master);
        public delegate int EntityDeleteExportHandler();
        public delegate int EntityDeleteImportHandler();

        private SyncEntityName _entity;
        private SyncType _type;
        private SyncDirection _direction;
        private SyncDirection _directionMask;
        private SyncMaster _master;
        private SyncMaster _masterMask;

        #region Constructors

        /// <summary>
        /// The table is built once at type initialization. The constructor is private, so these
        /// eight objects are the only instances. Customer, ProductData, SaleTransaction and
        /// InventoryTransaction use Update, while the other four use Both.
        /// </summary>
        private static SyncEntityDefinition[] _definitionList = 
        {
            new SyncEntityDefinition(SyncEntityName.Customer, SyncType.Update, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce), 

            new SyncEntityDefinition(SyncEntityName.Department, SyncType.Both, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce), 

            new SyncEntityDefinition(SyncEntityName.Category, SyncType.Both, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce), 

            new SyncEntityDefinition(SyncEntityName.ProductContent, SyncType.Both, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce),            

            new SyncEntityDefinition(SyncEntityName.ProductData, SyncType.Update, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce), 

            new SyncEntityDefinition(SyncEntityName.SaleTransaction, SyncType.Update, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce), 

            new SyncEntityDefinition(SyncEntityName.InventoryTransaction, SyncType.Update, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce), 

            new SyncEntityDefinition(SyncEntityName.ProductMatrix, SyncType.Both, SyncDirection.Export | SyncDirection.Import, SyncMaster.Replication | SyncMaster.ECommerce)
        };

        #endregion        

        /// <summary>
        /// The array itself is returned. Replacing an element changes what GetEntityDefinition
        /// finds from then on.
        /// </summary>
        public static SyncEntityDefinition[] DefinitionList
        {
            get { return _definitionList; }
        }

        /// <summary>
        /// The scan runs in table order and returns the first match, or null when no entry has that
        /// entity.
        /// </summary>
        public static SyncEntityDefinition GetEntityDefinition(SyncEntityName entity)
        {
            foreach (SyncEntityDefinition def in _definitionList)
            {
                if (def.Entity == entity)
                {
                    return def;
                }
            }

            return null;
        }

        /// <summary>
        /// The masks are fixed here, and no setter changes them afterwards. Direction and Master
        /// start as None until a caller sets them.
        /// </summary>
        private SyncEntityDefinition(SyncEntityName entity, SyncType type, SyncDirection directionMask, SyncMaster masterMask)
        {
            _entity = entity;
            _type = type;
            _directionMask = directionMask;
            _masterMask = masterMask;
            _direction = SyncDirection.None;
            _master = SyncMaster.None;
        }

        public SyncEntityName Entity
        {
            get { return _entity; }
            // Entity can be changed on a shared instance. If the Customer entry were set to
            // Department, a lookup for Department would return it, since it comes first in the
            // table.
            set { _entity = value; }
        }
        public SyncType Type
        {
            get { return _type; }
            set { _type = value; }
        }
        public SyncDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
        public SyncDirection DirectionMask
        {
            get { return _directionMask; }
        }
        public SyncMaster Master
        {
            get { return _master; }
            set { _master = value; }
        }
        public SyncMaster MasterMask
        {
            get { return _masterMask; }
        }
    }
}
