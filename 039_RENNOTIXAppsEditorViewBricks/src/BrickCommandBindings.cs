/*
 * Wires the brick view's seven routed commands into the CommandBindings of every given UI element,
 * giving each element its own CommandBinding per command. CanExecute handlers decide availability
 * from the MultiSelector found in the command parameter or else the sender, and from the manager's
 * main file and the brick file currently selected in the browser. Execute handlers turn the
 * selected BrickViewModel items into BrickFile objects and hand them to BrickViewActions.
 * Selection queries are deferred LINQ, so they reflect the selector's state at the moment they are
 * enumerated. The instance holds only the manager and stays reachable through the delegates stored
 * in the bindings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using RENNOTIX.Apps.Editor.View.Bricks.ViewModel;

using RENNOTIX.Editor.EntityCommands;

using RENNOTIX.Tools.G2Utility;

using RENNOTIX.Tools.Editor.Model;
using RENNOTIX.Tools.Editor.Model.Constraints;
using RENNOTIX.Tools.Editor.Model.Files;

namespace RENNOTIX.Apps.Editor.View.Bricks
{
   public class BrickCommandBindings
   {
      /// <summary>
      /// Supplies the main file for the create and load checks, and the brick file selected in the
      /// browser, which is the source side when references are added or removed.
      /// </summary>
      private
         readonly
            IBrickViewModelManager
               brickViewModelManager;

      /// <summary>
      /// Convenience entry point: the new instance is not stored here, but the bindings it adds
      /// hold delegates to it, so it lives as long as those elements keep their bindings.
      /// </summary>
      public static
         void Create
            (
               IBrickViewModelManager brickViewModelManager,
               params UIElement[] uiElements)
      {
         new BrickCommandBindings(brickViewModelManager, uiElements);
      }

      public BrickCommandBindings(
         IBrickViewModelManager brickViewModelManager_,
         params UIElement[] uiElements)
      {
         brickViewModelManager
            = brickViewModelManager_;
         
         // Collects each element's CommandBindings collection; an element listed twice gets every
         // binding twice, and an empty argument list adds no bindings at all.
         var commandBindingsList
            = (
               from
                  uiElement in
                     uiElements
               select
                  uiElement.CommandBindings
            ).ToList();
         
         BindCommand(
            commandBindingsList,
            Commands.UnloadSelectedBricks,
            UnloadSelectedBricks_Execute,
            UnloadSelectedBricks_CanExecute);

         BindCommand(
            commandBindingsList,
            Commands.AddSelectedBrickReferences,
            AddSelectedBrickReferences_Execute,
            AddSelectedBrickReferences_CanExecute);

         BindCommand(
            commandBindingsList,
            Commands.RemoveSelectedBrickReferences,
            RemoveSelectedBrickReferences_Execute,
            RemoveSelectedBrickReferences_CanExecute);
         
         BindCommand(
            commandBindingsList,
            Commands.CreateEmptyBrick,
            CreateEmptyBrick_Execute,
            CreateEmptyBrick_CanExecute);
         
         BindCommand(
            commandBindingsList,
            Commands.BrowseForBrick,
            BrowseForBrick_Execute,
            BrowseForBrick_CanExecute);

         BindCommand(
            commandBindingsList,
            Commands.SelectBrickEntities,
            SelectBrickEntities_Execute,
            SelectBrickEntities_CanExecute);

         BindCommand(
            commandBindingsList,
            Commands.CheckOutSelectedBricks,
            CheckOutSelectedBricks_Execute,
            CheckOutSelectedBricks_CanExecute);
      }
      
      private
         void
            CheckOutSelectedBricks_CanExecute(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         // Enabled when at least one selected brick file is read-only; a missing selector or an
         // empty selection gives false.
         e.CanExecute 
            = GetSelectedBrickFiles(sender, e).Any
            (
               b =>
                  b.IsReadOnly
            );
      }

      private
         void
            CheckOutSelectedBricks_Execute(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         // Materialized because CheckOutBricks enumerates the bricks more than once, so it must
         // see one fixed set rather than re-reading the live selection.
         var selectedBricks = GetSelectedBrickFiles(sender, e).ToList();
         BrickViewActions.CheckOutBricks(selectedBricks);
      }
      
      private
         void
            SelectBrickEntities_CanExecute(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         var selector
            = GetSelector(sender, e.Parameter);

         // True only if the selected bricks have at least one root entity between them; bricks
         // without root entities leave the command disabled.
         e.CanExecute
            = GetRootEntitiesOfSelectedBricks
                  (
                     selector
                  ).Any ();
      }

      private
         void
            SelectBrickEntities_Execute(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         var selector
            = GetSelector(sender, e.Parameter);

         var rootEntities
            = GetRootEntitiesOfSelectedBricks(selector);

         // Flattens each root's AllEntitiesRecursive into one list without removing duplicates,
         // e.g. two roots with 3 and 2 entities give 5 entries.
         var descendants
            = (
                  from
                     rootEntity in
                        rootEntities
                  from
                     entity in
                        rootEntity.AllEntitiesRecursive
                  select
                     entity
               ).ToList();

         // The count is taken before Scene entities are removed, so a list holding only Scene
         // entities still reaches SelectEntities, with an empty sequence.
         if(descendants.Count > 0)
         {
            // Scene entities are kept out of the selection, the same filter
            // BrickViewActions.SelectEntities applies.
            var descendantsExceptScene
               = from
                     entity in
                        descendants
                  where
                     !(entity is Scene)
                  select
                     entity;

            CoreEntityCommands.SelectEntities(descendantsExceptScene);
         }
      }

      private
         IEnumerable<Entity>
            GetRootEntitiesOfSelectedBricks(
               MultiSelector selector)
      {
         var selectedBricks
            = GetSelectedBrickFiles(
               selector);

         // Deferred: each enumeration re-reads the selector's current SelectedItems and every
         // brick's RootEntities.
         var rootEntities
            = from
                  brick in
                     selectedBricks
               from
                  entity in
                     brick.RootEntities
               select
                  entity;

         return
            rootEntities;
      }

      private
         void
            UnloadSelectedBricks_CanExecute(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         var selector = GetSelector(sender, e.Parameter);
         // Unload is enabled by a non-empty selection alone; the unload constraints are checked by
         // BrickViewActions.UnloadBricks when the command runs.
         CheckListHasSelectedItems(selector, e);
      }

      private
         void
            UnloadSelectedBricks_Execute(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         var selectedBricks
            = GetSelectedBrickFiles(sender, e);

         BrickViewActions.UnloadBricks(selectedBricks);
      }

      private
         void
            AddSelectedBrickReferences_CanExecute(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         // CheckFromAndTo sets CanExecute false when there is no source brick file or nothing is
         // selected, so the All check below never runs on an empty selection, where All would
         // return true.
         CheckFromAndTo(sender, e);

         if(e.CanExecute)
         {
            var selector = GetSelector(sender, e.Parameter);
            var selectedBrickViewModels = GetSelectedItems(selector);
            // Every selected view model must report IsValidReference; a single invalid item
            // disables the whole command.
            e.CanExecute
               = selectedBrickViewModels.All
                     (
                        b =>
                           b.IsValidReference
                     );
         }
      }

      private
         void
            AddSelectedBrickReferences_Execute(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         var selectedBrickViewModels = GetSelectedBrickFiles(sender, e);

         // The brick file selected in the browser is the reference source, and the selected list
         // items are the targets.
         BrickViewActions.AddBrickReferences(
            brickViewModelManager.SelectedBrickBrowserBrickFile,
            selectedBrickViewModels);
      }

      private
         void
            RemoveSelectedBrickReferences_CanExecute(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         // Removal only needs a source brick and a non-empty selection;
         // BrickViewActions.RemoveBrickReferences validates the targets when executed.
         CheckFromAndTo(sender, e);
      }

      private
         void
            RemoveSelectedBrickReferences_Execute(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         var selectedBricks = GetSelectedBrickFiles(sender, e);

         BrickViewActions.RemoveBrickReferences(
            brickViewModelManager.SelectedBrickBrowserBrickFile,
            selectedBricks);
      }

      private
         void
            CreateEmptyBrick_CanExecute(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         // Same constraint that BrickViewActions.VerifyCreateOrLoadBrick checks on execution,
         // starting from a null result; here a failure only disables the command and shows no
         // dialog.
         var result
            = BrickFileConstraints
               .CheckCreateOrLoadBrickConstraint
               (
                  brickViewModelManager.MainFile,
                  null
               );

         SetCanExecute(e, result.IsAllowed);
      }

      private
         void
            CreateEmptyBrick_Execute(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         BrickViewActions.CreateEmptyBrick();
      }
      
      private
         void
            BrowseForBrick_CanExecute(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         // Shares the create-or-load constraint with CreateEmptyBrick, so both commands are
         // enabled or disabled together.
         var result
            = BrickFileConstraints
               .CheckCreateOrLoadBrickConstraint
               (
                  brickViewModelManager.MainFile,
                  null
               );

         SetCanExecute(e, result.IsAllowed);
      }

      private
         void
            BrowseForBrick_Execute(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         BrickViewActions.BrowseForBrick();
      }
      
      private
         static
            void
               BindCommand(
                  IEnumerable<CommandBindingCollection> commandBindingsList,
                  RoutedCommand command,
                  ExecutedRoutedEventHandler executed,
                  CanExecuteRoutedEventHandler canExecute)
      {
         // A new CommandBinding is created for each collection, so no binding object belongs to
         // two elements.
         foreach(var commandBindings in commandBindingsList)
         {
            var commandBinding
               = new CommandBinding(
                  command,
                  executed,
                  canExecute);

            commandBindings.Add(commandBinding);
         }
      }

      private
         void
            CheckListHasSelectedItems(
               MultiSelector selector,
               CanExecuteRoutedEventArgs e)
      {
         // A null selector and an empty selection both yield NO_BRICKVIEWMODELS, so either case
         // disables the command.
         var selectedItem = GetSelectedItems(selector);
         SetCanExecute(e, selectedItem.Any());
      }

      private
         void
            CheckFromAndTo(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         // Reference commands need a source: with no brick file selected in the browser the
         // command is disabled before the selection is read.
         var brickBrowserFrom
            = brickViewModelManager.SelectedBrickBrowserBrickFile;

         if(brickBrowserFrom == null)
         {
            SetCanExecute(e, false);
            return;
         }

         var selector
            = GetSelector(sender, e.Parameter);
         
         CheckListHasSelectedItems(
            selector,
            e);
      }

      private
         MultiSelector
            GetSelector(
               object sender,
               object eParameter)
      {
         // The command parameter wins when it is a MultiSelector; otherwise the sender is tried,
         // and the result is null when neither is one.
         var selector
            = (eParameter as MultiSelector)
               ?? (sender as MultiSelector);
         
         return selector;
      }

      /// <summary>
      /// Two overloads are needed only because CanExecute and Executed pass different argument
      /// types; both read Parameter the same way.
      /// </summary>
      private
         IEnumerable<BrickFile>
            GetSelectedBrickFiles(
               object sender,
               CanExecuteRoutedEventArgs e)
      {
         var selector = GetSelector(sender, e.Parameter);
         return GetSelectedBrickFiles(selector);
      }

      private
         IEnumerable<BrickFile>
            GetSelectedBrickFiles(
               object sender,
               ExecutedRoutedEventArgs e)
      {
         var selector = GetSelector(sender, e.Parameter);
         return GetSelectedBrickFiles(selector);
      }

      private
         IEnumerable<BrickFile>
            GetSelectedBrickFiles(
               MultiSelector selector)
      {
         var selectedBrickViewModels
            = GetSelectedItems(selector);

         // Maps each selected view model to its BrickFile; deferred, like the selection it is
         // built from.
         var selectedBrickFiles
            = from
                  brickViewModel in
                     selectedBrickViewModels
               select
                  brickViewModel.BrickFile;
         
         return selectedBrickFiles;
      }
      
      private
         IEnumerable<BrickViewModel>
            GetSelectedItems(
               MultiSelector selector)
      {
         // Returns the shared empty array for a null selector or when no BrickViewModel is
         // selected, so callers never receive null.
         if(selector == null)
         {
            return NO_BRICKVIEWMODELS;
         }
         
         // OfType drops selected items that are not BrickViewModel, e.g. three selected items, one
         // of another type, give two.
         var selectedItems
            = selector.SelectedItems.OfType<BrickViewModel>();

         if(selectedItems.IsEmpty())
         {
            return NO_BRICKVIEWMODELS;
         }
         
         return selectedItems;
      }

      private
         static
            void
               SetCanExecute(
                  CanExecuteRoutedEventArgs e,
                  bool canExecute)
      {
         // Marking the event handled stops the CanExecute query from routing further up the
         // element tree, so this answer is final.
         e.CanExecute = canExecute;
         e.Handled = true;
      }

      /// <summary>
      /// A zero-length array cannot gain elements, so one instance can be returned to every caller.
      /// </summary>
      private
         static
            readonly
               IEnumerable<BrickViewModel>
                  NO_BRICKVIEWMODELS
                     = new BrickViewModel[]
                           {
                           };
   }
}
