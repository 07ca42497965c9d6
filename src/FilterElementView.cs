/*
 * Binds one filter-list cell to its FilterElementViewModel once a data context exists: the button
 * runs the select command, and the dot and background follow FilterEnabled and ItemSelected.
 */
using UnityEngine;
using Cirrious.MvvmCross.Binding.BindingContext;

public class FilterElementView: BaseCollectionViewCell<FilterElementViewModel>
{
    public UILabel LabelFilterDetail;
    public UISprite FilteredDot;
    public UIButton Button;
    public UISprite Selectedbackground;
    


    protected override void Awake()
    {
        base.Awake();

        this.DelayBind(()=>{

			var set = this.CreateBindingSet<FilterElementView, FilterElementViewModel>();

            set.Bind(Button)
                .To(vm => vm.SelectFilterTypeCommand);
            set.Bind(FilteredDot.gameObject)
                .For( "active")
                    .To(vm => vm.FilterEnabled);
            set.Bind(Selectedbackground.gameObject)
                .For("active")
                .To(vm => vm.ItemSelected);
            
            set.Apply();
            

            // Copied once rather than bound, so the label shows FilterDetail as it was at bind
            // time.
            LabelFilterDetail.text = ViewModel.FilterDetail;

			
        });
    }
}
