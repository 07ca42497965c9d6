/*
 * Drives one NGUI collection cell for an ElementViewModel. Awake waits for the view model, then
 * binds the sprite, texture, lock visuals and button command, and subscribes to color, scroll and
 * texture-name changes. A texture-name change only raises a flag. Update polls that flag each
 * frame, and once the texture has a mainTexture it sizes the texture, sprite and button collider
 * to Height, runs the view model's start and finish commands around the work, and may reposition
 * the parent UITable. OnPress swaps colors on press, and OnScroll springs the clipped parent panel
 * toward this cell.
 */
using UnityEngine;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Assets.Project.Views.UI;
using EvdaFen.Threading;
using DG.Tweening;
using Cirrious.MvvmCross.Binding.Bindings;

namespace Assets.Project.Views.UI
{
    public class ElementView: BaseCollectionViewCell<ElementViewModel>
    {
        public UISprite Sprite;
        public UIButton Button;
        public UISprite WhitewashSprite;

        public UILabel DisplayTextLabel;
        public Color TextLabelDefaultColor;
        public Color TextLabelSelectedColor;
        
        public UISprite LockSprite;
		public GameObject LockedGroup;

        public UITexture Texture;

        public UILabel LockLabel;

        /// <summary>
        /// Target pixel height for the texture in Update; the width follows from the texture's
        /// native aspect ratio.
        /// </summary>
        public int Height;

		/// <summary>
		/// Set by OnTextureChanged and cleared in Update after a resize, so each texture change
		/// leads to at most one resize pass.
		/// </summary>
		private bool _IsTextureChanged;

        public ElementView()
        {
        }

        protected override void Awake()
        {
            base.Awake();

            // DelayBind runs this body once a data context is set, which is why ViewModel can be
            // read directly inside it.
            this.DelayBind(() =>
            {
                var set = this.CreateBindingSet<ElementView, ElementViewModel>();

                set.Bind(Sprite).To(vm => vm.SpriteName);
                set.Bind(Texture).To(vm => vm.TextureName);
                
                set.Bind(WhitewashSprite.gameObject).For("active").To(vm => vm.IsLocked);
                set.Bind(LockSprite.gameObject).For("active").To(vm => vm.IsLocked);

				if ( LockedGroup != null )
				{
                	// The locked group is shown only while IsCheating is false, through the Not
                	// converter; LockLabel is bound only when that group exists.
                	set.Bind(LockedGroup).For( "active").To( vm => vm.UserDataService.UserData.IsCheating ).WithConversion( Converters.Not );
					if ( LockLabel != null )
					{	
                		set.Bind(LockLabel).To( vm => vm.LockText );
					}
				}
                set.Bind(Button).To(vm => vm.OnSelectCommand);

                // Copied once from the initial SpriteName rather than bound, so later SpriteName
                // changes reach Sprite but not the button's normal sprite.
                Button.normalSprite = ViewModel.SpriteName;

                if (DisplayTextLabel != null)
                {
                    set.Bind(DisplayTextLabel).To(vm => vm.DisplayText);
                 
                    Sprite.color = TextLabelDefaultColor;
                    if (Texture != null)
                    {
                        Texture.color = TextLabelDefaultColor;
                    }
                  

                }


                //on color changed
                AddDisposable(
                    ViewModel.WeakSubscribe(() => ViewModel.ChangedColor, (s, e) => OnColorChanged()));

				//on scrolling
				AddDisposable(
                    ViewModel.WeakSubscribe(() => ViewModel.OnScroll, (s, e) => OnScroll()));
                
                //on texture changed
                AddDisposable(
                    ViewModel.WeakSubscribe(() => ViewModel.TextureName, (s, e) => OnTextureChanged()));



                set.Apply();

                // Runs the texture handler by hand after Apply, so a texture already named at bind
                // time is sized without waiting for a change notification.
                OnTextureChanged();

                // The view model's color is applied at bind time only when ChangedColor is already
                // true; otherwise the default colors set above remain.
                if (ViewModel.ChangedColor)
                {
                    OnColorChanged();
                }
            });
        }
        
        private void OnTextureChanged()
        {
			_IsTextureChanged = true;
			// The flag is raised even for an empty name, but only a non-empty name points the
			// button's tween target at the button's own GameObject.
			if ( string.IsNullOrEmpty(ViewModel.TextureName))
			{
				return;
			}
            Button.tweenTarget = Button.gameObject;
        }

        private void Update()
        {
			// Waits frame by frame until the texture actually has a mainTexture, so sizing never
			// runs against a texture with no native size.
			if ( _IsTextureChanged && Texture != null && Texture.mainTexture != null) 
			{
				ViewModel.ActionStartCommand.Execute();
				// Free plus MakePixelPerfect snaps to native size, and switching to BasedOnHeight
				// records that ratio, so setting height rescales the width. Example: a 200x100
				// texture with Height 50 becomes 100x50.
				Texture.keepAspectRatio = UIWidget.AspectRatioSource.Free;
				Texture.MakePixelPerfect();
				Texture.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
				Texture.height = Height;
				Texture.MarkAsChanged();
				Sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
				Sprite.width = Texture.width;
				Sprite.height = Texture.height;
				Sprite.MarkAsChanged();

                var collider = Button.gameObject.GetComponent<BoxCollider>();
                if ( collider != null )
                {
					// The collider footprint matches the resized texture while its depth is kept.
					collider.size = new Vector3(Texture.width, Texture.height, collider.size.z);
                }
                _IsTextureChanged = false;
				// Queued for later on the main thread; the null checks rely on Unity's
				// destroyed-object comparison, so the finish step is skipped if the cell is gone
				// by then.
				UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
				{
						if (this != null && gameObject != null && ViewModel != null)
							{
								ViewModel.ActionFinishCommand.Execute();
                                // The table is repositioned only when ActionCount reads zero after
                                // the finish command.
                                if (ViewModel.ActionCount == 0)
                                {
									UITable table = GetComponentInParent<UITable>();
									if (table != null)
									{
										table.Reposition();
									}
                                }
							}
				});
			}
            
        }



        /// <summary>
        /// NGUI press message handler; colors change only when DisplayTextLabel is assigned,
        /// matching the defaults set in Awake.
        /// </summary>
        public void OnPress(bool isPressed)
        {
            if (DisplayTextLabel != null)
            {

                if (isPressed)
                {
                    DisplayTextLabel.color = TextLabelSelectedColor;
                    Sprite.color = TextLabelSelectedColor;
                    if (Texture != null)
                    {
                        Texture.color = TextLabelSelectedColor;
                    }

                }
                else
                {
                    DisplayTextLabel.color = TextLabelDefaultColor;
                    Sprite.color = TextLabelDefaultColor;
                    if (Texture != null)
                    {
                        Texture.color = TextLabelDefaultColor;
                    }

                }
            }
        }
        
        /// <summary>
        /// Applies one view model color to the sprite, the texture and all three button state
        /// colors.
        /// </summary>
        public void OnColorChanged()
        {
            Sprite.color = ViewModel.Color;
            Texture.color = ViewModel.Color;
            Button.pressed = ViewModel.Color;
            Button.hover = ViewModel.Color;
            Button.defaultColor = ViewModel.Color;
        }
        
        public void OnScroll()
        {
            UIPanel panel = NGUITools.FindInParents<UIPanel>(this.gameObject);
            // Only clipped panels are scrolled; with an unclipped parent the call has no effect.
            if (panel != null && panel.clipping != UIDrawCall.Clipping.None)
            {
                UIScrollView scrollView = panel.GetComponent<UIScrollView>();
                
                var pos = base.transform.position;
                // The spring target is the negated cell position in panel space, shifted by half
                // the sprite width on x. Example: cell at (300, -40, 0) with Sprite width 120
                // gives (-240, 40, 0).
                Vector3 offset = -panel.cachedTransform.InverseTransformPoint(pos);
                Vector3 adaptedOffset = new Vector3(offset.x + Sprite.width / 2  , offset.y, offset.z);
                
                // Restrict the drag to be horizontal only
                if (!scrollView.canMoveHorizontally)
                {
                    Vector3 constraint = panel.cachedTransform.localPosition;
                    adaptedOffset.x = constraint.x;
                }
                
                // Restrict the drag to be vertical only
                if (!scrollView.canMoveVertically)
                {
                    adaptedOffset.y = panel.cachedTransform.localPosition.y;
                }


                // The axis restrictions above change adaptedOffset, so the spring target keeps the
                // panel's current position on a locked axis.
                SpringPanel.Begin(panel.cachedGameObject, adaptedOffset, 6f).onFinished = ()=>{                
                    // After the spring settles, the panel is pulled back inside its scroll bounds
                    // on the axes it may move along, correcting a target past the content edge.
                    UIScrollView _scrollView = panel.gameObject.GetComponent<UIScrollView>();
                    _scrollView.RestrictWithinBounds(true, _scrollView.canMoveHorizontally, _scrollView.canMoveVertically);
                };
            }
        }
        
        private void autoScroll()
        {
        }
    }
}
