/*
 * A property record whose PropertyId and PropertyName get no SQLite column and simply read and
 * write the inherited hMy and Description.
 */
using SQLite;

namespace TALRAREL.Mobile.Models
{
    public class Property : talrarelBaseModel
    {
        [Ignore]
        public long PropertyId { 
            get { return hMy; } 
            set { hMy = value; }  
        }
        [Ignore]
        public string PropertyName { 
            get { return Description; } 
            set { Description = value; } 
        }
    }
}
