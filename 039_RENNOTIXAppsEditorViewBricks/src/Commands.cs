/*
 * Declares the seven routed commands that BrickCommandBindings binds to handlers; bindings and
 * command sources match by these instances, so each field must keep the same object.
 */
using System.Windows.Input;

namespace RENNOTIX.Apps.Editor.View.Bricks
{
   public static class Commands
   {
      public static RoutedCommand UnloadSelectedBricks = new RoutedCommand();
      public static RoutedCommand AddSelectedBrickReferences = new RoutedCommand();
      public static RoutedCommand RemoveSelectedBrickReferences = new RoutedCommand();
      public static RoutedCommand CreateEmptyBrick = new RoutedCommand();
      public static RoutedCommand BrowseForBrick = new RoutedCommand();
      public static RoutedCommand SelectBrickEntities = new RoutedCommand();
      public static RoutedCommand CheckOutSelectedBricks = new RoutedCommand();
   }
}
