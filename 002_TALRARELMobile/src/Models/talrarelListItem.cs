/*
 * A named list entry with a selection flag, built on talrarelBaseModel.
 */
namespace TALRAREL.Mobile.Models
{
    public class talrarelListItem : talrarelBaseModel
    {
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }
}
