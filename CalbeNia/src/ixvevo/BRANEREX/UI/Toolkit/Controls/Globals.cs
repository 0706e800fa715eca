namespace ixvevo.BRANEREX.UI.Toolkit.Controls
{
}
