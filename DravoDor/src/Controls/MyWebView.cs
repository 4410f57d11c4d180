/*
 * WebView subclass whose constructor adds nothing to the base.
 */
using Xamarin.Forms;

namespace DravoDor.Controls
{
    public class MyWebView : WebView
    {

        
       public MyWebView()
        {
            
        }
    }
}
