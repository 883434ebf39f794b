namespace TALRAREL.Mobile.Models
{
    public class Attachment : talrarelBaseModel
    {
        // This is the type of the object being attached to
        public int        ObjectType { get; set; }

        // This is the RecordID of the record we want to associate the Attachment with
        public long       RecordId { get; set; }

        // This is the date and time the record is attached to the object
        public System.DateTime AttachedOn  { get; set; }

        // Record to save the full path to the file
        public string     FilePath { get; set; }

        // Type of Action (Add, Edit, or Delete)
        public string AttachmentType { get; set; }

        /// <summary>
        /// No property is set here, so AttachedOn starts at DateTime.MinValue and FilePath and
        /// AttachmentType stay null until assigned.
        /// </summary>
        public Attachment() : base()
        {
            
        }
    }
}
