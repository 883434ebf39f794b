/*
 * Keeps a local Attachment table in step with a web service and opens attachment files on the
 * device. SyncAttachmentsAsync pulls the records for one object type and record id and updates or
 * inserts them by Code. GetAttachmentFileAsync downloads one file's bytes, names the file from the
 * locally stored record's Description, writes it through the platform IFileSystem service and
 * opens it, so a file can be opened only after its record has been synced. The query methods read
 * the connection shared through talrarelBaseDAL.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using TALRAREL.Mobile.Interfaces;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;
using TALRAREL.Mobile.Views;
using System.Linq;

namespace TALRAREL.Mobile.BaseData
{
    public class talrarelAttachmentDAL : talrarelBaseDAL
    {
        protected override void CreateTables()
        {
            // Runs from the base constructor each time an instance is made; sqlite-net's
            // CreateTable creates the table when it is absent and adds any missing columns.
            CreateTable<Attachment>();
        }

        public async void SyncAttachmentsAsync(AttachmentObjectType attachmentObjectType, long recordId)
        {
            try
            {
            var attachmentWS = new talrarelWebAPIService<IList<Dictionary<string, string>>>("GetAttachments");
            var parms = new Dictionary<string, string>();
            parms.Add("ObjectType", ((int)attachmentObjectType).ToString());
            parms.Add("RecordId", recordId.ToString());
            var callResult = await attachmentWS.SendWebRequestAsync(parms);
            if (callResult.IsSuccess)
            {
                var result = callResult.Response;
                // Loaded once before the loop, so a row inserted inside the loop is not in this
                // list: two response entries with the same new Code both become new rows. Saved
                // rows that are absent from the response are left in place.
                var attachmentsSaved = Table<Attachment>().ToList();
                foreach (Dictionary<string, string> attachment in result)
                {
                    // Codes are compared without case, so a saved "ab1" is updated by a response
                    // entry "AB1" and its Code takes the response's casing.
                    var attachmentRec = attachmentsSaved.Where(o => o.Code.ToLower() == attachment["Code"].ToLower()).FirstOrDefault();
                    if (attachmentRec == null)
                        attachmentRec = new Attachment();

                    // A missing key throws KeyNotFoundException and a malformed number or date
                    // throws FormatException. The outer catch logs it and skips the remaining
                    // entries, while entries already saved stay saved. DateTime.Parse uses the
                    // current culture.
                    attachmentRec.hMy = long.Parse(attachment["Id"]);
                    attachmentRec.Code = attachment["Code"];
                    attachmentRec.Description = attachment["Description"];
                    attachmentRec.ObjectType = int.Parse(attachment["ObjectType"]);
                    attachmentRec.RecordId = long.Parse(attachment["RecordId"]);
                    attachmentRec.AttachedOn = DateTime.Parse(attachment["AttachedOn"]);
                    attachmentRec.FilePath = attachment["FilePath"];
                    attachmentRec.AttachmentType = attachment["AttachmentType"];

                    // Save inserts when ID is 0, as it is for a new Attachment, and otherwise
                    // updates the matched row.
                    Save(attachmentRec);
                }
            }
            }
            catch (Exception ex)
            {
                // Errors are only logged here, so nothing reaches the caller.
                talrarelDatabaseLogging.LogMessage($"{ex.Message}. Source: GetAttachments.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        public async void GetAttachmentFileAsync(talrarelBaseContentPage parent, long AttachmentId)
        {
            try
            {
                var attachmentWS = new talrarelWebAPIService<object>("GetAttachmentFile");
                var parms = new Dictionary<string, string>();
                parms.Add("AttachmentId", AttachmentId.ToString());
                var callResult = await attachmentWS.SendWebRequestAsync(parms);
                if (callResult.IsSuccess)
                {
                    // The as cast turns any response that is not a byte array into null.
                    var attachmentResult = callResult.Response as byte[];

                    // The file name comes from the synced record. When no row has this hMy,
                    // GetAttachment returns null and the resulting exception is logged by the
                    // catch below.
                    var fileName = GetAttachment(AttachmentId).Description;
                    var fileSystem = DependencyService.Get<IFileSystem>();

                    var filePath = fileSystem.SaveFile(attachmentResult, fileName, "");
                    parent.HideMenu();

                    //Open file default file viewer app
                    fileSystem.OpenFile(filePath);
                }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage($"{ex.Message}. Source: GetAttachmentFile.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }
        }

        public Attachment GetAttachment(long hMy)
        {
            // Returns null when no row matches; hMy holds the Id taken from the sync response, not
            // the local ID.
            return Table<Attachment>().Where(o => o.hMy.Equals(hMy)).FirstOrDefault();
        }

        public List<Attachment> GetAttachments(AttachmentObjectType attachmentObjectType)
        {
            var attachments = new List<Attachment>();

            // ObjectType is filtered in the query, and the rows are copied into a new list so the
            // query runs now.
            foreach (Attachment attachment in Table<Attachment>().Where(o => o.ObjectType.Equals(attachmentObjectType)))
            {
                attachments.Add(attachment);
            }

            return attachments;
        }

        public List<Attachment> GetAttachments()
        {
            var attachments = new List<Attachment>();

            foreach (Attachment attachment in Table<Attachment>())
            {
                attachments.Add(attachment);
            }

            return attachments;
        }

    }
}
