/*
 * Defines the handler signature: a sender plus HyperlinkClickedEventArgs.
 */
namespace Pribetra.Win
{
    public delegate void HyperlinkClickedEventHandler(object sender, HyperlinkClickedEventArgs e);
}
