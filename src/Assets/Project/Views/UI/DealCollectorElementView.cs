/*
 * Shows one page of a deal collector in a collection cell: four deal slots, a reward area, a
 * coloured background and stamp animations. Awake defers binding until a view model exists. It
 * then ties each slot's empty and filled objects to whether the matching Deal entry is null, and
 * ties the reward area to the page's locked state. It also subscribes weakly to the view model's
 * OnScroll event, which springs the enclosing clipped panel toward this cell. After the bindings
 * are applied, it sets the background texture from the view model's colour mode and runs the first
 * stamp animation whose flag is set.
 */
using System.Linq;
using System.ComponentModel;
using Cirrious.CrossCore.Converters;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using DG.Tweening;
using UnityEngine;

namespace Assets.Project.Views.UI
{
    public class DealCollectorElementView : BaseCollectionViewCell<DealCollectorElementViewModel>
    {
		public UITexture DealCollectorBG;
		public GameObject HeaderLineContainer;

		[Header("Top Left")]
		public GameObject EmptySlot1;
		public GameObject Container1;
		public UITexture SpecialDealIcon1;
		public UILabel SpecialDealNameLabel1;
		public UIButton BtnEmpty1;
		public UIButton BtnDeal1;
		public UISprite TopLeftStampTick;
		
		[Header("Top Right")]
		public GameObject EmptySlot2;
		public GameObject Container2;
		public UITexture SpecialDealIcon2;
		public UILabel SpecialDealNameLabel2;
		public UIButton BtnEmpty2;
		public UIButton BtnDeal2;
		public UISprite TopRightStampTick;
		
		[Header("Bottom Left")]
		public GameObject EmptySlot3;
		public GameObject Container3;
		public UITexture SpecialDealIcon3;
		public UILabel SpecialDealNameLabel3;
		public UIButton BtnEmpty3;
		public UIButton BtnDeal3;
		public UISprite BottomLeftStampTick;
		
		[Header("Bottom Right")]
		public GameObject EmptySlot4;
		public GameObject Container4;
		public UITexture SpecialDealIcon4;
		public UILabel SpecialDealNameLabel4;
		public UIButton BtnEmpty4;
		public UIButton BtnDeal4;
		public UISprite BottomRightStampTick;

		[Header("Deal Reward Empty")]
		public GameObject DealRewardEmptySlot;
		public UILabel ShowDealLabel;
		public UIButton BtnRewardEmpty;
		
		[Header("Deal Reward Container")]
		public GameObject DealRewardContainer;
		public UITexture DealRewardIcon;
		public GameObject UnlockDealLabelContainer;
		public UILabel UnlockDealLabel;
		public UILabel UnlockDealLabelShadow;
		public GameObject OutLineContainer;
		public UIButton BtnRewardDeal;
		public UISprite DealRewardStampTick;

		public DealCollectorElementView () {}

		protected override void Awake()
		{
			base.Awake();
			
			// Everything inside reads ViewModel, including BackgroundOnChange and Stamp, so it
			// must stay in this deferred block rather than run directly in Awake.
			this.DelayBind(() => {
				var set = this.CreateBindingSet<DealCollectorElementView, DealCollectorElementViewModel>();
				// The header line shows only when the first slot holds a deal.
				set.Bind(HeaderLineContainer).For("active").To(vm => vm.Deal[0]).WithConversion(Converters.NotNull);
				
				// Each slot binds IsNull and NotNull to the same entry, so exactly one of its
				// EmptySlot and Container is active. For example, a null Deal[1] shows EmptySlot2
				// and hides Container2.
				set.Bind(EmptySlot1).For("active").To(vm => vm.Deal[0]).WithConversion(Converters.IsNull);
				set.Bind(Container1).For("active").To(vm => vm.Deal[0]).WithConversion(Converters.NotNull);
				set.Bind(SpecialDealIcon1).To(vm => vm.SpecialDealTexture[0]);
				set.Bind(SpecialDealNameLabel1).To(vm => vm.SpecialDealName[0]);
				// All four empty buttons share EmptySlotCommand, while each filled button has its
				// own numbered command.
				set.Bind(BtnEmpty1).To(vm => vm.EmptySlotCommand);
				set.Bind(BtnDeal1).To(vm => vm.DealCommand1);
				
				set.Bind(EmptySlot2).For("active").To(vm => vm.Deal[1]).WithConversion(Converters.IsNull);
				set.Bind(Container2).For("active").To(vm => vm.Deal[1]).WithConversion(Converters.NotNull);
				set.Bind(SpecialDealIcon2).To(vm => vm.SpecialDealTexture[1]);
				set.Bind(SpecialDealNameLabel2).To(vm => vm.SpecialDealName[1]);
				set.Bind(BtnEmpty2).To(vm => vm.EmptySlotCommand);
				set.Bind(BtnDeal2).To(vm => vm.DealCommand2);
				
				set.Bind(EmptySlot3).For("active").To(vm => vm.Deal[2]).WithConversion(Converters.IsNull);
				set.Bind(Container3).For("active").To(vm => vm.Deal[2]).WithConversion(Converters.NotNull);
				set.Bind(SpecialDealIcon3).To(vm => vm.SpecialDealTexture[2]);
				set.Bind(SpecialDealNameLabel3).To(vm => vm.SpecialDealName[2]);
				set.Bind(BtnEmpty3).To(vm => vm.EmptySlotCommand);
				set.Bind(BtnDeal3).To(vm => vm.DealCommand3);
				
				set.Bind(EmptySlot4).For("active").To(vm => vm.Deal[3]).WithConversion(Converters.IsNull);
				set.Bind(Container4).For("active").To(vm => vm.Deal[3]).WithConversion(Converters.NotNull);
				set.Bind(SpecialDealIcon4).To(vm => vm.SpecialDealTexture[3]);
				set.Bind(SpecialDealNameLabel4).To(vm => vm.SpecialDealName[3]);
				set.Bind(BtnEmpty4).To(vm => vm.EmptySlotCommand);
				set.Bind(BtnDeal4).To(vm => vm.DealCommand4);
				
				// When IsLockedPage is true the empty reward slot shows. Not hides the reward
				// container in that case, so the two are never active together.
				set.Bind(DealRewardEmptySlot).For("active").To(vm => vm.IsLockedPage);
				set.Bind(DealRewardContainer).For("active").To(vm => vm.IsLockedPage).WithConversion(Converters.Not);
				set.Bind(ShowDealLabel).To(vm => vm.ToShowDealRewardText);
				set.Bind(DealRewardIcon).To(vm => vm.DealRewardThumbnail);
				
				// Gets the negation of IsDealRewardUnlocked, the opposite of what OutLineContainer
				// receives below.
				set.Bind(UnlockDealLabelContainer).To(vm => vm.IsDealRewardUnlocked).WithConversion(Converters.Not);
				// Label and shadow get the same text so the shadow always matches.
				set.Bind(UnlockDealLabel).To(vm => vm.ToUnlockDealRewardText);
				set.Bind(UnlockDealLabelShadow).To(vm => vm.ToUnlockDealRewardText);
				set.Bind(OutLineContainer).To(vm => vm.IsDealRewardUnlocked);
				set.Bind(BtnRewardDeal).To(vm => vm.DealRewardCommand);
				
				// The weak subscription keeps the view model from holding this cell alive, and
				// AddDisposable ends the subscription along with the cell.
				AddDisposable(this.ViewModel.WeakSubscribe(() => this.ViewModel.OnScroll, (s, e) => 
				                                             { 
					OnScroll();
				}));
				
				// Apply comes after every Bind call, so all bindings take effect together.
				set.Apply();

				BackgroundOnChange();
				Stamp();
            });
		}

		/// <summary>
		/// Only a clipped ancestor panel is scrolled. The target is the negated position of this
		/// cell in the panel's local space. For example, a cell at panel-local x 600 gives x -600.
		/// On any axis the scroll view cannot move along, the panel keeps its current local
		/// coordinate.
		/// </summary>
		public void OnScroll(){
			UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);

			if(panel != null && panel.clipping != UIDrawCall.Clipping.None){
				UIScrollView scrollview = panel.GetComponent<UIScrollView>();
				
				Vector3 offset = transform.position;
				
				Vector3 constraint = -panel.cachedTransform.InverseTransformPoint(offset);
				
				if(!scrollview.canMoveHorizontally)constraint.x = panel.cachedTransform.localPosition.x;
				if(!scrollview.canMoveVertically)constraint.y = panel.cachedTransform.localPosition.y;
				
				// The panel springs toward the target. When it finishes, RestrictWithinBounds
				// pulls the content back inside the scroll view's bounds in case the target
				// overshot them.
				SpringPanel.Begin(panel.cachedGameObject, new Vector3(constraint.x,constraint.y,constraint.z), 12f).onFinished = ()=>{
					UIScrollView UIScrollView = panel.gameObject.GetComponent<UIScrollView>();
					UIScrollView.RestrictWithinBounds(true, UIScrollView.canMoveHorizontally, UIScrollView.canMoveVertically);
					Debug.Log("Enable Page: "+ViewModel.PageNumber);
				};
			}
		}

		/// <summary>
		/// Loads the background texture from Resources by a name chosen from the colour mode. Any
		/// other mode leaves the current texture unchanged.
		/// </summary>
		public void BackgroundOnChange() {
			if (ViewModel.DealCollectorBGTextureMode == DealCollectorElementViewModel.DealCollectorBGColor.blue) {
				DealCollectorBG.mainTexture = Resources.Load("new_bg_blue") as Texture;
			} else if (ViewModel.DealCollectorBGTextureMode == DealCollectorElementViewModel.DealCollectorBGColor.green) {
				DealCollectorBG.mainTexture = Resources.Load("new_bg_green") as Texture;
			} else if (ViewModel.DealCollectorBGTextureMode == DealCollectorElementViewModel.DealCollectorBGColor.pink) {
				DealCollectorBG.mainTexture = Resources.Load("new_bg_pink") as Texture;
			} else if (ViewModel.DealCollectorBGTextureMode == DealCollectorElementViewModel.DealCollectorBGColor.yellow) {
				DealCollectorBG.mainTexture = Resources.Load("new_bg_yellow") as Texture;
			}
		}

		/// <summary>
		/// Only the first true flag, in top-left, top-right, bottom-left, bottom-right order, is
		/// animated. Each tick starts at 3x scale and shrinks to 1x over one second, with a stamp
		/// sound.
		/// </summary>
		public void Stamp() {
			if(ViewModel.ShowTopLeftStamp){
				TopLeftStampTick.transform.localScale = new Vector3(3f,3f,3f);
				TopLeftStampTick.transform.DOScale(new Vector3(1f,1f,1f),1f);
				GameController.Instance.SoundService.PlaySoundEffect("StampEffect", false);
			}else if(ViewModel.ShowTopRightStamp){
				TopRightStampTick.transform.localScale = new Vector3(3f,3f,3f);
				TopRightStampTick.transform.DOScale(new Vector3(1f,1f,1f),1f);
				GameController.Instance.SoundService.PlaySoundEffect("StampEffect", false);
			}else if(ViewModel.ShowBottomLeftStamp){
				BottomLeftStampTick.transform.localScale = new Vector3(3f,3f,3f);
				BottomLeftStampTick.transform.DOScale(new Vector3(1f,1f,1f),1f);
				GameController.Instance.SoundService.PlaySoundEffect("StampEffect", false);
			}else if(ViewModel.ShowBottomRightStamp){
				// The bottom-right case chains two stamps: the bottom-right tick shrinks first,
				// then the callback reveals the reward tick, shrinks it and plays a second sound.
				var seq = DOTween.Sequence();
				seq.Append(BottomRightStampTick.transform.DOScale(new Vector3(1f,1f,1f),1f));
				seq.AppendCallback(() => {
					DealRewardStampTick.enabled = true;
					DealRewardStampTick.transform.DOScale(new Vector3(1f,1f,1f),1f);
					GameController.Instance.SoundService.PlaySoundEffect("StampEffect", false);
				});

				// These setup lines run before seq.Play, so the reward tick is hidden and both
				// ticks start at 3x when the sequence begins. The first sound plays now and the
				// second plays about one second later.
				DealRewardStampTick.enabled = false;
				BottomRightStampTick.transform.localScale = new Vector3(3f,3f,3f);
				DealRewardStampTick.transform.localScale = new Vector3(3f,3f,3f);
				GameController.Instance.SoundService.PlaySoundEffect("StampEffect", false);
				seq.Play();
			}
		}
	}
}
