/*
 * The toolkit's helpers namespace, imported by TimeSpinner; none of its types is used here.
 */
namespace ixvevo.BRANEREX.UI.Toolkit.Helpers
{
}
