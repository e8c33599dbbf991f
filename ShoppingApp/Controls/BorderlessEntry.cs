/*
 * Entry subclass with no members of its own; Preserve keeps members from linker removal.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ShoppingApp.Controls
{
    [Preserve(AllMembers = true)]
    public class BorderlessEntry : Entry
    {
    }
}
