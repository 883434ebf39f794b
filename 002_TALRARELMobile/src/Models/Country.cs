/*
 * A country record that adds an integer address type to the inherited talrarelBaseModel members.
 */
using SQLite;

namespace TALRAREL.Mobile.Models
{
    public class Country : talrarelBaseModel
    {
        public Country() : base()
        {
        }

        public int AddrType { get; set; }
    }
}
