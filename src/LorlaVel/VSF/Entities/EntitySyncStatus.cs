using System;

namespace LorlaVel.VSF.Entities
{
    /// <summary>
    /// When an entity was first synced and last exported, imported and delete-exported; stored
    /// through the data connector's EntitySyncStatus model, keyed by LocalId, found by Name.
    /// </summary>
    public class EntitySyncStatus : EntityBase
    {
        /// <summary>
        /// The earliest sync date used: the smallest date SQL Server's datetime holds.
        /// </summary>
        public static readonly DateTime MinimumEntitySyncDate = new DateTime(1753, 1, 1);

        public string Name { get; set; }

        public DateTime? InitializeDate { get; set; }

        public DateTime? LastExport { get; set; }

        public DateTime? LastImport { get; set; }

        public DateTime? LastDeleteExport { get; set; }

        public long LastImportTimeStamp { get; set; }

        public int LastImportId { get; set; }
    }
}
