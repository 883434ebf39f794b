using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
    /// <summary>
    /// The scroll view that holds the content of a talrarelBaseContentPage3.
    /// </summary>
    public class talrarelScrollView : ScrollView
    {
    }
}
