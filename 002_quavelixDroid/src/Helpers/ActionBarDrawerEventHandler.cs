/*
 * Handler signature taking a sender and ActionBarDrawerEventArgs.
 */
namespace quavelix.Droid.Helpers
{
    public delegate void ActionBarDrawerChangedEventHandler(object s, ActionBarDrawerEventArgs e);
}
