/*
 * A content page that adds nothing to its base page; its constructor only runs the base
 * constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Models;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
    public class talrarelInfoPage : talrarelBaseContentPage
    {
        public talrarelInfoPage() : base()
        {
        }
    }
}
