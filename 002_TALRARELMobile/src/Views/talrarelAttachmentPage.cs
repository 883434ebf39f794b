/*
 * Shows the attachments of one record as a panel hosted inside a parent page. The constructor
 * builds a fixed title row and an empty container. The title row's close icon asks the parent page
 * to hide its menu. LoadAttachments must then be called to fill the container: it first pulls the
 * record's attachments from the web API into the local attachment store, then rebuilds the list
 * from that store, so local data is still shown when the request fails. Tapping a row passes that
 * row's attachment id and the parent page to the data layer to fetch the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    internal class talrarelAttachmentPage : View
    {
        private readonly talrarelStackLayout layoutContent;
        private readonly talrarelStackLayout layoutAttachments;
        private readonly talrarelStackLayout layoutTitle;
        private readonly talrarelLabel labelTitle;
        private readonly talrarelIcon iconClose;
        /// <summary>
        /// Page that hosts this panel; its HideMenu is called on close and it is passed on when a
        /// file is fetched.
        /// </summary>
        private readonly talrarelBaseContentPage pageParent;
        /// <summary>
        /// Created by LoadAttachments, or lazily by the tap handler if a row is tapped before one
        /// exists.
        /// </summary>
        private talrarelAttachmentDAL dalAttachment;

        /// <summary>
        /// The visible tree lives in layoutContent, so callers place Content in their own layout
        /// rather than this object.
        /// </summary>
        public View Content
        {
            get
            {
                return this.layoutContent;
            }
        }

        /// <summary>
        /// Width and height are forwarded to layoutContent, the object that is actually laid out.
        /// </summary>
        public double WidthRequest
        {
            get
            {
                return this.layoutContent.WidthRequest;
            }
            set
            {
                this.layoutContent.WidthRequest = value;
            }
        }

        public double HeightRequest
        {
            get
            {
                return this.layoutContent.HeightRequest;
            }
            set
            {
                this.layoutContent.HeightRequest = value;
            }
        }

        /// <summary>
        /// Object type and record id together select which attachments are requested from the
        /// server and which stored ones are listed.
        /// </summary>
        private AttachmentObjectType AttachmentObjectType { get; set; }

        private long RecordId { get; set; }

        public talrarelAttachmentPage(talrarelBaseContentPage page, AttachmentObjectType AttachmentObjectType, long RecordId)
        {
            pageParent = page;
            this.AttachmentObjectType = AttachmentObjectType;
            this.RecordId = RecordId;

            layoutContent = new talrarelStackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layoutTitle = new talrarelStackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            layoutContent.Children.Add(layoutTitle);

            labelTitle = new talrarelLabel()
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Attachments",
                LabelType = LabelTypes.SectionTitle
            };
            layoutTitle.Children.Add(labelTitle);

            iconClose = new talrarelIcon("FontAwesome_Pro_Regular.otf")
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.End,
                Icon = IconSet.md_Close,
                AccessibilityID = "acc_id_icon_close"
            };

            // The close icon only calls HideMenu on the parent page; this class keeps no open or
            // closed state of its own.
            iconClose.IconClicked += (a, c) => { pageParent.HideMenu(); };

            layoutTitle.Children.Add(iconClose);

            layoutAttachments = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            layoutContent.Children.Add(layoutAttachments);

        }

        /// <summary>
        /// Being async void, callers cannot await it, so the list appears some time after the call
        /// returns; each call replaces the rows an earlier call built.
        /// </summary>
        internal async void LoadAttachments()
        {
            dalAttachment = new talrarelAttachmentDAL();
            // Only the server sync is guarded: a network or parse failure is logged, and the
            // method still goes on to show what the local store already holds.
            try
            {
            //Attachements from the server
            var reqAtch = new talrarelWebAPIService<IList<Dictionary<string, string>>>("GetAttachments");
            // The enum is sent as its integer value, e.g. an object type with value 3 and record
            // 42 become ObjectType "3" and RecordId "42".
            var reqParam = new Dictionary<string, string>
            {
                { "ObjectType", ((int)AttachmentObjectType).ToString() },
                { "RecordId", RecordId.ToString() }
            };

            var res = await reqAtch.SendWebRequestAsync(reqParam);
            if (res.IsSuccess)
            {
                foreach (Dictionary<string, string> d in res.Response)
                {
                    // hMy is the key: a local row with the same hMy is updated in place, otherwise
                    // a new Attachment is created.
                    Attachment objSaveAttach = dalAttachment.GetAttachment(long.Parse(d["hMy"]));
                    if (objSaveAttach == null)
                    {
                        objSaveAttach = new Attachment();
                    }
                    // Every field is overwritten from the server data; a missing key or an
                    // unparsable number or date throws, which ends the sync for the remaining
                    // items.
                    objSaveAttach.hMy = long.Parse(d["hMy"]);
                    objSaveAttach.Description = d["Description"];
                    objSaveAttach.ObjectType = int.Parse(d["ObjectType"]);
                    objSaveAttach.RecordId = long.Parse(d["RecordId"]);
                    objSaveAttach.AttachedOn = DateTime.Parse(d["AttachedOn"]);
                    objSaveAttach.FilePath = d["FilePath"];
                    objSaveAttach.AttachmentType = d["AttachmentType"];
                    dalAttachment.Save(objSaveAttach, true);
                }
            }
            }
            catch (Exception ex)
            {
                talrarelDatabaseLogging.LogMessage($"{ex.Message}. Source: GetAttachments.", talrarelDatabaseLogging.talrarelLogType.ERROR);
            }

            // Cleared only after the sync, so the previous list stays on screen while the request
            // is in flight.
            layoutAttachments.Children.Clear();

            //Content
            var atchScollView = new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layoutAttachments.Children.Add(atchScollView);

            var contentAttachments = new talrarelStackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            atchScollView.Content = contentAttachments;

            //Load from DB
            foreach (var attach in dalAttachment.GetAttachments(AttachmentObjectType).Where(o => o.RecordId == RecordId))
            {
                // Rows come from the local store, narrowed by object type in the query and by
                // record id in the filter. The row's Name holds the attachment's hMy so the tap
                // handler can tell which attachment was tapped.
                var atchCell = new talrarelStackLayout()
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Name = attach.hMy.ToString(),
                    AccessibilityID = "acc_id_stklayout_atch_cell"
                };

                // The last four characters of FilePath, lowercased, pick the icon: "Scan.PDF"
                // gives ".pdf" and the PDF icon, while "photo.jpeg" gives "jpeg" and the generic
                // file icon.
                var iconFile = new talrarelIcon("FontAwesome_Pro_Regular.otf")
                {
                    Icon = attach.FilePath.Substring(attach.FilePath.Length - 4, 4).ToLower() switch
                    {
                        ".pdf" => IconSet.fa_FilePdfO,
                        ".jpg" => IconSet.fa_FilePictureO,
                        _ => IconSet.fa_FileO,

                    }
                };

                var layoutDetail = new talrarelStackLayout();

                var labelType = new talrarelLabel
                {
                    LabelType = LabelTypes.ItemTitle
                };

                var labelDescription = new talrarelLabel
                {
                    LabelType = LabelTypes.ItemSubTitle
                };

                labelType.Text = attach.AttachmentType;
                labelDescription.Text = attach.Description;

                layoutDetail.Children.Add(labelType);
                layoutDetail.Children.Add(labelDescription);

                atchCell.Children.Add(iconFile);
                atchCell.Children.Add(layoutDetail);

                // Each row gets its own recognizer, and all of them share one handler that tells
                // rows apart by sender.
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                atchCell.GestureRecognizers.Add(tapGestureRecognizer);
                tapGestureRecognizer.Tapped += TapGesture_Tapped;

                var frameCell = new talrarelFrame()
                {
                    Content = atchCell,
                    BorderColor = Color.Gray
                };
                contentAttachments.Children.Add(frameCell);
            }
        }

        /// <summary>
        /// Reads the tapped row's Name back as the attachment id and asks the data layer to fetch
        /// that file for the parent page; the call is not awaited.
        /// </summary>
        private void TapGesture_Tapped(object sender, EventArgs e)
        {
            if (dalAttachment == null)
            {
                dalAttachment = new talrarelAttachmentDAL();
            }
            dalAttachment.GetAttachmentFileAsync(pageParent, int.Parse(((Controls.talrarelStackLayout)sender).Name));
        }
    }
}
