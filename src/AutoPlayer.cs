/*
 * Drives the game's UI automatically by finding live views in the scene and executing their
 * view-model commands in the order a player would. Run starts two independent self-restarting
 * coroutines: CheckForActions, which on each cycle clears furniture actions, orders products into
 * empty slots, stocks ready products onto matching furniture, and then may move furniture, buy
 * furniture or switch boutique based on the configured probabilities; and ClearPopUps, which keeps
 * closing level-up, quest and alert popups. Each UI step is followed by a CommandInterval wait so
 * the UI can update before the next scene search. Stop halts both loops, because both run on this
 * component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Assets.Project.Views.UI;
using Cirrious.CrossCore;
using EvdaFen;
using SellaZo.Models.DB;
using SellaZo.Models.Document.UI;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Scene-persistent single instance; a later copy destroys only its own component in Awake, not its
/// GameObject.
/// </summary>
public class AutoPlayer : MonoBehaviour {
    public static AutoPlayer Instance;

    /// <summary>
    /// Seconds to wait between one full CheckForActions cycle and the next.
    /// </summary>
    public float ActionInterval;
    /// <summary>
    /// Seconds to wait after each UI command, giving views time to appear or refresh before the
    /// next FindObjectsOfType scan.
    /// </summary>
    public float CommandInterval;

    /// <summary>
    /// Compared against a fresh Random.Range(0, 1) each cycle: for example, 0.25 runs the move on
    /// roughly a quarter of cycles, and 0 never runs it, because the roll is never below 0.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float MoveFurnitureProbability;

    [Range(0.0f, 1.0f)]
    public float BuyFurnitureProbability;

    [Range(0.0f, 1.0f)]
    public float ChangeBoutiqueProbability;

    private delegate IEnumerator CoroutineDelegate();
    /// <summary>
    /// Picks which command to run from a view model, so TryExecuteCommand can do the null check
    /// once for every command kind.
    /// </summary>
    private delegate ICommand GetCommandDelegate<in T>(T viewModel);

    private const string TRACE_TAG = "AutoPlayer";

    public AutoPlayer() { }
  
    private void Awake() {
        // Keeps the first instance; the static reference is what makes any later copy remove
        // itself.
        if (Instance) {
            Destroy(this);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Resolved from the Mvx container on every access rather than cached.
    /// </summary>
    private UserDataService _userDataService {
        get { return Mvx.Resolve<UserDataService>(); }
    }

    /// <summary>
    /// Looked up in the scene on every access, so it returns null whenever the main menu view is
    /// not present; TryExecuteCommand then logs a warning instead of throwing. The other view-model
    /// properties below work the same way.
    /// </summary>
    private MainMenuViewModel _mainMenuViewModel {
        get {
            var mainMenuView = FindObjectOfType<MainMenuView>();
            return mainMenuView == null ? null : mainMenuView.ViewModel;
        }
    }

    private OrderViewModel _orderViewModel {
        get {
            var orderView = FindObjectOfType<OrderView>();
            return orderView == null ? null : orderView.ViewModel;
        }
    }

    private DecorateViewModel _decorateViewModel {
        get {
            var decorateView = FindObjectOfType<DecorateView>();
            return decorateView == null ? null : decorateView.ViewModel;
        }
    }

    private MultiBoutiquesPanelViewModel _multiBoutiquePanelViewModel {
        get {
            var multiBoutiquesPanelView = FindObjectOfType<MultiBoutiquesPanelView>();
            return multiBoutiquesPanelView == null ? null : multiBoutiquesPanelView.ViewModel;
        }
    }

    public void Run() {
        StartCoroutine(CheckForActions());
        StartCoroutine(ClearPopUps());
    }

    public void Stop() {
        StopAllCoroutines();
    }

    /// <summary>
    /// Steps run strictly in sequence, because each is awaited through StartCoroutine before the
    /// next one starts.
    /// </summary>
    private IEnumerator CheckForActions() {
        yield return StartCoroutine(CleanUpAll());
        yield return StartCoroutine(OrderRandomProducts());
        yield return StartCoroutine(StockRandomProducts());

        if (Random.Range(0.0f, 1.0f) < MoveFurnitureProbability)
            yield return StartCoroutine(MoveRandomFurniture());

        if (Random.Range(0.0f, 1.0f) < BuyFurnitureProbability)
            yield return StartCoroutine(BuyRandomFurniture());

        if (Random.Range(0.0f, 1.0f) < ChangeBoutiqueProbability)
            yield return StartCoroutine(ChangeRandomBoutique());

        yield return new WaitForSeconds(ActionInterval);
        // Starts a fresh cycle as a new coroutine, and this one then ends; Stop is the only thing
        // that breaks the chain.
        StartCoroutine(CheckForActions());
    }

    private void TryExecuteCommand<T>(T viewModel, GetCommandDelegate<T> getCommand, object parameter = null) {
        if (viewModel == null) {
            EvdaFenDebugTrace.TaggedWarning(TRACE_TAG, "Failed to execute command.");
            return;
        }

        // Only the view model is checked for null; the command returned by getCommand is executed
        // as is.
        getCommand(viewModel).Execute(parameter);
    }

    private IEnumerator CleanUpAll() {
        // Keeps handling one random actionable furniture per pass and rescans after each wait, so
        // it finishes only once no furniture shows a popover it can act on.
        while (true) {
            var actionableFurnitures = from x in FindObjectsOfType<FurnitureView>().Select(x => x.ViewModel)
                                       where x.State != FurnitureViewModel.PopoverState.None && x.CanPerformAction
                                       select x;

            if (!actionableFurnitures.Any())
                break;

            TryExecuteCommand(actionableFurnitures.GetRandomElement(), x => x.ActionCommand);
            yield return new WaitForSeconds(CommandInterval);
        }
    }

    private IEnumerator OrderRandomProducts() {
        while (true) {
            var emptySlotElements = from x in FindObjectsOfType<SlotElementView>().Select(x => x.ViewModel)
                                    where x.UserSlot.SlotState == SlotState.Empty
                                    select x;

            if (!emptySlotElements.Any())
                break;

            // Each pass runs one full order flow: open the Order tab, pick an unlocked category,
            // pick an affordable unlocked product, order it, close with Done, then rescan for
            // empty slots.
            TryExecuteCommand(_mainMenuViewModel, x => x.TabCommand, MainMenuViewModel.TabIndex.TAB_INDEX_ORDER);
            yield return new WaitForSeconds(CommandInterval);

            var selectableCategoryElements = from x in FindObjectsOfType<ElementView>().Select(x => x.ViewModel)
                                             where x.IsLocked == false
                                             select x;

            // yield break ends the whole ordering loop, not just this pass; CheckForActions then
            // carries on with stocking.
            if (!selectableCategoryElements.Any()) {
                EvdaFenDebugTrace.TaggedWarning(TRACE_TAG, "No selectable category elements found. Stopping order.");
                yield break;
            }

            TryExecuteCommand(selectableCategoryElements.GetRandomElement(), x => x.OnSelectCommand);
            yield return new WaitForSeconds(CommandInterval);

            var selectableProductElements =  from x in FindObjectsOfType<ProductElementView>().Select(x => x.ViewModel)
                                             where x.Locked == false && (_userDataService.CanSpendCoin(x.Product.OrderCost) && _userDataService.CanSpendGem((ushort) x.Product.GemOrderCost)) 
                                             select x;

            if (!selectableProductElements.Any()) {
                EvdaFenDebugTrace.TaggedWarning(TRACE_TAG, "No selectable product elements found. Stopping order");
                yield break;
            }

            TryExecuteCommand(selectableProductElements.GetRandomElement(), x => x.SelectAssetCommand);
            yield return new WaitForSeconds(CommandInterval);

            TryExecuteCommand(_orderViewModel, x => x.OrderAssetCommand);
            yield return new WaitForSeconds(CommandInterval);

            TryExecuteCommand(_orderViewModel, x => x.DoneCommand);
            yield return new WaitForSeconds(CommandInterval);
        }
    }

    private IEnumerator StockRandomProducts() {
        while (true) {
            var readySlotElements = from x in FindObjectsOfType<SlotElementView>().Select(x => x.ViewModel)
                                    where x.UserSlot.SlotState == SlotState.IsReady
                                    select x;

            if (!readySlotElements.Any())
                break;

            // The slot's product leads to its behaviour, which names up to two furniture types
            // that can sell it.
            var slot      = readySlotElements.GetRandomElement();
            var product   = _userDataService.GetProduct(slot.UserSlot.ProductId);
            var productBehaviour = _userDataService.GetProductBehaviour(product);
            // Type id 2 is matched only when it is above 0, so, for example, with ids 4 and 0 only
            // type-4 furniture qualifies. ToArray fixes the result so that Any and the random pick
            // see the same set.
            var emptyFurnitures = (from x in FindObjectsOfType<FurnitureView>().Select(x => x.ViewModel)
                                   where x.FurnitureNew.FurnitureTypeId == productBehaviour.SoldFurnitureTypeId1 || (productBehaviour.SoldFurnitureTypeId2 > 0 && x.FurnitureNew.FurnitureTypeId == productBehaviour.SoldFurnitureTypeId2)
                                   where !x.FurnitureNew.IsStocking
                                   where x.FurnitureNew.AttachmentId == 0
                                   where x.FurnitureNew.OnSaleProductId == 0
                                   select x).ToArray();

            // Stops all stocking as soon as the chosen slot has no free matching furniture, even
            // if other ready slots remain.
            if (!emptyFurnitures.Any())
                break;

            // Tapping the slot comes first so that the later StockCommand on the furniture acts on
            // this slot's product.
            TryExecuteCommand(slot, x => x.TapCommand);
            yield return new WaitForSeconds(CommandInterval);

            TryExecuteCommand(emptyFurnitures.GetRandomElement(), x => x.StockCommand);
            yield return new WaitForSeconds(CommandInterval);
        }
    }

    private IEnumerator MoveAndRotateRandomly(FurnitureViewModel furnitureViewModel) {
        // Position is assigned directly from a free grid cell, with no command involved.
        var freePosition = BaseGridSystem.Instance.GetRandomFreePosition();
        furnitureViewModel.Position = freePosition;

        // The integer overload excludes its maximum, giving 0, 1 or 2 rotations, each preceded by
        // a wait.
        var rotateCount = Random.Range(0, 3);
        for (var i = 0; i < rotateCount; i++) {
            yield return new WaitForSeconds(CommandInterval);
            TryExecuteCommand(furnitureViewModel, x => x.RotateFurnitureCommand);
        }
    }

    private IEnumerator MoveRandomFurniture() {
        var furnitureViews = FindObjectsOfType<FurnitureView>();
        var furniture = furnitureViews.GetRandomElement().ViewModel;

        // Furniture is switched into move mode through a published message before its position is
        // changed.
        furniture.Publish(FurnitureCollectionViewChangeModeMessage.ChangeToMoveMode(this, furniture.FurnitureNew));
        yield return new WaitForSeconds(CommandInterval);

        yield return StartCoroutine(MoveAndRotateRandomly(furniture));
        yield return new WaitForSeconds(CommandInterval);

        // Place and save run back to back with no wait in between.
        TryExecuteCommand(furniture, x => x.PlaceFurnitureCommand);
        TryExecuteCommand(furniture, x => x.SaveFurnitureLocationCommand);

        yield return new WaitForSeconds(CommandInterval);
    }

    private IEnumerator BuyRandomFurniture() {
        TryExecuteCommand(_mainMenuViewModel, x => x.TabCommand, MainMenuViewModel.TabIndex.TAB_INDEX_DECORATE);
        yield return new WaitForSeconds(CommandInterval);

        // Categories labelled "Walls" or "Tiles" are excluded by their displayed text before the
        // lock check.
        var selectableCategoryElements = from x in FindObjectsOfType<ElementView>().Where(x => x.DisplayTextLabel.text != "Walls" && x.DisplayTextLabel.text != "Tiles").Select(x => x.ViewModel)
                                         where x.IsLocked == false
                                         select x;

        if (!selectableCategoryElements.Any()) {
            EvdaFenDebugTrace.TaggedWarning(TRACE_TAG, "No selectable category elements found. Stopping buying.");
            yield break;
        }

        TryExecuteCommand(selectableCategoryElements.GetRandomElement(), x => x.OnSelectCommand);
        yield return new WaitForSeconds(CommandInterval);

        var selectableDecorateElements = from x in FindObjectsOfType<DecorateElementView>().Select(x => x.ViewModel)                                         
                                         where x.IsMaxStock == false
                                         where x.State != DecorateElementState.Locked
                                         where (!x.IsGemItem && _userDataService.CanSpendCoin((int)x.Cost)) || (x.IsGemItem && _userDataService.CanSpendGem((ushort)x.Cost))
                                         select x;
        TryExecuteCommand(selectableDecorateElements.GetRandomElement(), x => x.OnSelectedCommand);
        yield return new WaitForSeconds(CommandInterval);

        // The furniture created by selecting a decorate element is found as the one whose view
        // model is in edit mode.
        var furniture = FindObjectsOfType<FurnitureView>().FirstOrDefault(x => x.ViewModel.IsEdit);
        if (furniture == null) {
            EvdaFenDebugTrace.TaggedWarning(TRACE_TAG, "No new furniture found! Stopping buying");
            // Closes the decorate screen directly so the bot does not stay in it when no new
            // furniture appeared.
            if (_decorateViewModel != null)
                _decorateViewModel.DoneCommand.Execute(null);

            yield break;
        }

        yield return StartCoroutine(MoveAndRotateRandomly(furniture.ViewModel));
        yield return new WaitForSeconds(CommandInterval);

        TryExecuteCommand(furniture.ViewModel, x => x.BuyFurnitureCommand);
        yield return new WaitForSeconds(CommandInterval);

        TryExecuteCommand(_decorateViewModel, x => x.DoneCommand);
        yield return new WaitForSeconds(CommandInterval);
    }

    private IEnumerator ChangeRandomBoutique() {
        TryExecuteCommand(_mainMenuViewModel, x => x.TabCommand, MainMenuViewModel.TabIndex.TAB_INDEX_MAP);
        yield return new WaitForSeconds(CommandInterval);

        var multiBoutiqueElements = from x in FindObjectsOfType<MultiBoutiquesElementView>().Select(x => x.ViewModel)
                                    where !x.IsCurrentBoutique
                                    where !x.IsLocked
                                    select x;

        // With no other unlocked boutique to pick, the map panel is closed so the next cycle
        // starts from the main view.
        if (!multiBoutiqueElements.Any()) {
            TryExecuteCommand(_multiBoutiquePanelViewModel, x => x.CloseCommand);                                    
            yield break;
        }

        TryExecuteCommand(multiBoutiqueElements.GetRandomElement(), x => x.SelectBoutiqueCommand);
        yield return new WaitForSeconds(CommandInterval);   
    }

    /// <summary>
    /// Runs alongside CheckForActions; each pass checks the popups in a fixed order, closes any it
    /// finds with a wait after each, and then restarts itself.
    /// </summary>
    private IEnumerator ClearPopUps() {
        var levelupPanel = FindObjectOfType<LevelUpPanelView>();
        // Close Levelup panel
        if (levelupPanel != null) {
            levelupPanel.ViewModel.CloseCommand.Execute(null);
            yield return new WaitForSeconds(CommandInterval);
        }
            
        var questReward = FindObjectOfType<QuestRewardView>();
        // Close Quest Reward
        if (questReward != null) {
            questReward.ViewModel.CloseCommand.Execute(null);
            yield return new WaitForSeconds(CommandInterval);
        }
      
        // Close Quest panel
        var questPanel= FindObjectOfType<QuestPanelView>();
        if (questPanel != null) {
            questPanel.ViewModel.CloseCommand.Execute(null);
            yield return new WaitForSeconds(CommandInterval);
        }

        // Close alert View
        var alert = FindObjectOfType<AlertView>();
        if (alert != null) {
            // Alerts are closed through the view's own DoClose rather than a view-model command.
            alert.DoClose();
            yield return new WaitForSeconds(CommandInterval);
        }

        yield return new WaitForSeconds(CommandInterval);
        StartCoroutine(ClearPopUps());
    }
}
