/*
 * Wraps one brand as a selectable list item. The constructor looks up the brand by id through the
 * parent's user data service, and the select command passes that brand to the caller's callback.
 * SpriteName builds its path from the brand's sprite name.
 */
using System.Windows.Input;
using System;

using Cirrious.MvvmCross.ViewModels;

using SellaZo.Models.DB;

public class BrandElementViewModel : BaseViewModel
{
	public BrandElementViewModel(BaseViewModel parent, int brandId, Action<Brand> onBrandSelected, bool isDisabled){
		Parent = parent;
		UserDataService = parent.UserDataService;
		// Fetched once here; SpriteName and selection both read this same instance.
		Brand = UserDataService.GetBrand(brandId);
		OnBrandSelected = onBrandSelected;
		IsDisabled = isDisabled;
	}
	
	public string SpriteName{
		get {
			return string.Format("02merchandize/{0}", Brand.SpriteName);
		}
	}
	
	public Brand Brand{
		get;
		private set;
	}
	
	private Action<Brand> OnBrandSelected;
	
	private bool _isDisabled = false;
	public bool IsDisabled{
		get{
			return _isDisabled;
		}
		set{
			_isDisabled = value;
			RaisePropertyChanged(()=>IsDisabled);
		}
	}
	
	public ICommand SelectBrandCommand{
		get{
			return _SelectBrandCommand ?? (_SelectBrandCommand = new MvxCommand(()=>SelectBrand()));
		}
	}
	
	private void SelectBrand(){
		OnBrandSelected(Brand);
	}
	private ICommand _SelectBrandCommand = null;
}
