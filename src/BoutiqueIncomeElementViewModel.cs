/*
 * Holds one boutique's row for an income list: the name and unlock level come from the boutique,
 * the income and locked flag from the caller, and none can change after construction.
 */
using Cirrious.MvvmCross.ViewModels;

using SellaZo.Models.DB;

public class BoutiqueIncomeElementViewModel : BaseViewModel
{
	public BoutiqueIncomeElementViewModel(BaseViewModel parent, Boutique boutique, int income, bool isLocked){
		Parent = parent;
		BoutiqueName = boutique.BoutiqueName;
		Income = income;
		IsLocked = isLocked;
		UnlockLevel = boutique.UnlockLevel;
	}
	public string BoutiqueName{
		get;
		private set;
	}
	
	public int Income{
		get;
		private set;
	}
	
	public bool IsLocked{
		get;
		private set;
	}
	
	public int UnlockLevel{
		get;
		private set;
	}
}
