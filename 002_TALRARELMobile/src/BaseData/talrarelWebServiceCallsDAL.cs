/*
 * Keeps WebServiceCalls rows in the system database and uses a row's ModifiedOn timestamp as a
 * handle. HandleExists looks a handle up by that timestamp, and GetHandle maps a row ID back to
 * its timestamp.
 */
using System;
using System.Linq;

using TALRAREL.Mobile.Models;

namespace TALRAREL.Mobile.BaseData
{
   public class talrarelWebServiceCallsDAL : talrarelSystemDAL
    {
        #region Database Creation
        protected override void CreateTables()
        {
            CreateTable<WebServiceCalls>();
        }
        #endregion
        #region WebServiceCalls
        public bool HandleExists(DateTime dtHandle)
        {
            var webServiceCall = Table<WebServiceCalls>().Where(H => H.ModifiedOn == dtHandle).FirstOrDefault();
            if (webServiceCall == null)
            {
                return false;
            }
            else
            {
                // A matching row whose ID is 0 or less still counts as absent.
                return (webServiceCall.ID > 0);
            }
        }

        public DateTime GetHandle(long handle)
        {
            var webServiceCall = Table<WebServiceCalls>().Where(H => H.ID == handle).FirstOrDefault();
            if (webServiceCall == null)
            {
                // An unknown ID returns a fixed early DateTime instead of null, so callers must
                // compare against that value.
                return new DateTime(1900, 1, 1);
            }
            else
            {
                return webServiceCall.ModifiedOn;
            }
        }

        public void DeleteAll()
        {
            // Clears every stored call.
            DeleteAll<WebServiceCalls>();
        }
        #endregion
    }


    }
