/*
 * Abstract base for every model class here, giving each table an auto-incremented SQLite key plus
 * shared change flags, code, description and timestamps.
 */
using System;
using SQLite;

namespace TALRAREL.Mobile.Models
{
    public abstract class talrarelBaseModel
    {
        /// <summary>
        /// sqlite-net assigns ID when the row is inserted, so a new object keeps 0 until it is
        /// saved.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public long ID { get; set; }
        public bool HasLocalChanges { get; set; }
        public long hMy { get; set; }
        public string Description { get; set; }
        public string Code { get; set; }
        public DateTime ModifiedOn { get; set; }
        public DateTime ServerTimeStamp { get; set; }
        public bool IsModified { get; set; }
    }
}
