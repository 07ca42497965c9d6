/*
 * Plays a customer trying out the product it carries at a piece of furniture. Start reads the
 * target furniture, the carried product and its ProductBehaviour, then dispatches on the
 * TryBehaviour string to one of seven wrappers, each calling TryAction with fixed clip names and
 * flags. TryAction registers the whole sequence: the furniture animation at the chosen spot, the
 * start clip, hold and prop changes, the try clip, the undoing of those changes, the furniture
 * animation backwards and the end clip. Execute reports progress and Stop disposes the animation.
 */
using System;
using RAIN.Action;
using SellaZo.Models.DB;
using UnityEngine;
using Animation = UnityEngine.Animation;

[RAINAction]
public class AnimateTryingAction : RAINAction
{
    private RAIN.Core.AI _ai;
    private CustomerModule _customerModule;
    private AnimationModule _animationModule;

    public AnimateTryingAction()
    {
    }


    public override void Start(RAIN.Core.AI ai)
    {
        base.Start(ai);

        if (_ai != ai)
        {
            _ai = ai;

            _customerModule = new CustomerModule(ai);
            _animationModule = new AnimationModule(ai, _customerModule);
        }

        try
        {
            CustomerAIModel customerAIModel = _customerModule.AIModel;
            FurnitureView targetFurniture = customerAIModel.GetTargetFurniture();
            Product carriedProduct = customerAIModel.GetCarriedProduct();
            ProductBehaviour productBehaviour = customerAIModel.GetProductBehaviour(carriedProduct);

            if (productBehaviour == null)
            {
                throw new InvalidOperationException("No product behaviour");
            }

            // A null TryBehaviour, or a string matching no case, registers no steps, because the
            // switch has no default.
            string tryBehaviour = productBehaviour.TryBehaviour;

            if (tryBehaviour != null)
                switch (tryBehaviour)
                {
                    case "TryClothes":
                        TryClothes(carriedProduct, productBehaviour, targetFurniture);
                        break;
                    case "TryShoes":
                        TryShoes(carriedProduct, productBehaviour, targetFurniture);
                        break;
                    case "TryBag":
                        TryBag(carriedProduct, productBehaviour, targetFurniture);
                        break;
                    case "TryCosmetic":
                        TryCosmetic(carriedProduct, productBehaviour, targetFurniture);
                        break;
                    case "TryNails":
                        TryNails(carriedProduct, productBehaviour, targetFurniture);
                        break;
                    case "ReadMagazine":
                        ReadMagazine(carriedProduct, productBehaviour, targetFurniture);
                        break;
                    case "WatchModel":
                        WatchModel(carriedProduct, productBehaviour, targetFurniture);
                        break;
            }
        }
        catch (InvalidOperationException e)
        {
            Debug.LogException(e);
        }
    }

    private void WatchModel(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture)
    {
        // Watching and magazine reading have no start or end clip, keep the hold animation off
        // during the try, keep product and props on the character, and reset heel height around
        // the try.
        TryAction(product, productBehaviour, targetFurniture,
            null,
            null,//It's to walk to model
            "WatchModel",
            null,
            false,
            true,
            false,
            true);
    }

    private void ReadMagazine(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture)
    {
        TryAction(product, productBehaviour, targetFurniture,
            null,
            null,//It's to walk to chair
            "ReadMagazine",
            null,
            false,
            true,
            false,
            true);
    }

    /// <summary>
    /// Cosmetic and nails pull a chair before the try and push it back after; the product and its
    /// pickup props are despawned for the try clip and restored after it.
    /// </summary>
    private void TryCosmetic(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture)
    {
        TryAction(product, productBehaviour, targetFurniture,
            "PullChair",
            null,//It's to walk to cosmetic
            "TryCosmetic",
            "PushChair",
            false,
            false,
            false,
            true);
    }

    private void TryNails(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture)
    {
        TryAction(product, productBehaviour, targetFurniture,
            "PullChair",
            null,//It's to walk to washBasin
            "TryNails",
            "PushChair",
            false,
            false,
            false,
            true);
    }

    private void TryClothes(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture)
    {
        // Clothes open and close the fitting-room door around InFitting and leave heel height
        // alone.
        TryAction(product, productBehaviour, targetFurniture,
            "OpenDoor",
            null,
            "InFitting",
            "CloseDoor",
            false,
            true,
            false,
            false);
    }

    private void TryBag(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture)
    {
        TryAction(product, productBehaviour, targetFurniture,
            null,
            null,
            "TryBag",
            null,
            false,
            true,
            false,
            false);
    }

    private void TryShoes(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture)
    {
        // Shoes are the only wrapper that equips the product during the try clip; with heel reset
        // on, heel height is reset after StandToSit and adjusted again only after the hold
        // animation restarts.
        TryAction(product, productBehaviour, targetFurniture,
            "StandToSit",
            "PutDownBox",
            "TryShoes",
            "SitToStand",
            false,
            false,
            true,
            true);
    }

    /// <summary>
    /// Each clip argument may be null, since the wrappers pass null for steps they skip, and it is
    /// still handed to AnimateAndWait.
    /// </summary>
    private void TryAction(Product product, ProductBehaviour productBehaviour, FurnitureView targetFurniture,
        string startInteractAnimation = null,
        string preTryAnimation = null,
        string tryAnimation = null,
        string endInteractAnimation = null,
        bool isContinueHoldAnimation = false,
        bool isContinuePickupPropsAndProduct = false,
        bool isTryEquipProduct = false,
        bool isResetHeelHeight=false
    )
    {
        // The spot is found by matching the transform of the move_target object in working memory
        // against the furniture's Spots; with no move target or no match the index stays 0, so the
        // first spot is animated.
        GameObject moveTargetGo = _ai.WorkingMemory.GetItem<GameObject>("move_target");
        int spotIndex = 0;
        if (moveTargetGo)
        {
            Transform moveTargetTransform = moveTargetGo.transform;
            for (int i = 0; i < targetFurniture.Spots.Length; i++)
            {
                if (moveTargetTransform == targetFurniture.Spots[i])
                {
                    spotIndex = i;
                    break;
                }
            }
        }

        // The furniture animation is added before the start clip and its reverse before the end
        // clip, both at the spotIndex captured here, so for clothes the door opens with OpenDoor
        // and plays back before CloseDoor.
        _animationModule.AddCallback(() => targetFurniture.PlayAnimation(spotIndex));
        _animationModule.SetAutoActionToPose(false);

        _animationModule.AnimateAndWait(startInteractAnimation);

        if (isResetHeelHeight)
        {
            _animationModule.AddCallback(_customerModule.ResetHeelHeight);
        }

        // Unless the hold is meant to continue, the hold animation stops after the start clip and
        // restarts near the end, so the try clip plays without it.
        if (!isContinueHoldAnimation)
        {
            _animationModule.StopHolding(productBehaviour.HoldAnimation);
        }

        _animationModule.AnimateAndWait(preTryAnimation);

        // Two exclusive branches: the pickup props and product are either removed for the try and
        // restored after it, or they stay and, when the behaviour spawns props with a positive
        // PropsId, the Animation under the spawn locator plays during the try and is stopped and
        // rewound after it.
        if (!isContinuePickupPropsAndProduct)
        {
            _animationModule.UnequipProps(productBehaviour.PickUpEquipProps);
            _animationModule.DespawnProduct(product, productBehaviour);
        }
        else if(productBehaviour.IsSpawnProps && product.PropsId>0)
        {
            _animationModule.AddCallback(() =>
            {
                Transform transform = _animationModule.CharacterModule.GetLocator(productBehaviour.SpawnLocator);
                var anim = transform.GetComponentInChildren<Animation>();
                if (anim)
                {
                    anim.Play();
                }
            });
        }

        // Equip and unequip bracket the try clip; when heel reset is off, heel height is adjusted
        // after each, so it matches whatever is worn at that point.
        if (isTryEquipProduct)
        {
            _animationModule.EquipItem(product, productBehaviour);
            if (!isResetHeelHeight)
            {
                _animationModule.AddCallback(_customerModule.AdjustHeelHeight);
            }
        }

        _animationModule.AnimateAndWait(tryAnimation);

        if (isTryEquipProduct)
        {
            _animationModule.UnequipItem(product, productBehaviour);
            if (!isResetHeelHeight)
            {
                _animationModule.AddCallback(_customerModule.AdjustHeelHeight);
            }
        }

        if (!isContinuePickupPropsAndProduct)
        {
            _animationModule.SpawnProduct(product, productBehaviour);
            _animationModule.EquipProps(productBehaviour.PickUpEquipProps);
        }
        else if (productBehaviour.IsSpawnProps && product.PropsId > 0)
        {
            _animationModule.AddCallback(() =>
            {
                Transform transform = _animationModule.CharacterModule.GetLocator(productBehaviour.SpawnLocator);
                var anim = transform.GetComponentInChildren<Animation>();
                if (anim)
                {
                    anim.Stop();
                    anim.Rewind();
                }
            });
        }

        if (!isContinueHoldAnimation)
        {
            _animationModule.StartHolding(productBehaviour.HoldAnimation);
        }
        // With heel reset on, heel height was reset after the start clip and is adjusted again
        // only here, after the product and hold are restored.
        if (isResetHeelHeight)
        {
            _animationModule.AddCallback(_customerModule.AdjustHeelHeight);
        }

        _animationModule.AddCallback(() => targetFurniture.PlayAnimationBackwards(spotIndex));

        _animationModule.AnimateAndWait(endInteractAnimation);

        // Auto pose returns only after the end clip is registered, and PlayPose then adds the
        // final pose.
        _animationModule.SetAutoActionToPose(true);
        _animationModule.PlayPose();
    }

    public override ActionResult Execute(RAIN.Core.AI ai)
    {
        return _animationModule.PlayAnimation();
    }

    public override void Stop(RAIN.Core.AI ai)
    {
        _animationModule.DisposeAnimation();
        base.Stop(ai);
    }
}
