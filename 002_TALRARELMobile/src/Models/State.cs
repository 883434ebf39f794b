/*
 * A state record that adds a long CountryhMy to the inherited talrarelBaseModel members.
 */
using SQLite;

namespace TALRAREL.Mobile.Models
{
    public class State : talrarelBaseModel
    {
        public State() : base()
        {
        }

        public long CountryhMy { get; set; }
    }
}
