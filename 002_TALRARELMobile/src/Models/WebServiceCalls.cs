/*
 * A web service call record that adds nothing to the inherited talrarelBaseModel members.
 */
using SQLite;

namespace TALRAREL.Mobile.Models
{
    public class WebServiceCalls : talrarelBaseModel
    {
        public WebServiceCalls() : base()
        {
        }
    }
}
