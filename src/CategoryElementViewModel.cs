/*
 * Wraps a Category as a selectable element whose sprite path is the category's sprite name under
 * 02merchandize/, keeping the bare name available.
 */
using System;
using SellaZo.Models.DB;

public class CategoryElementViewModel : ElementViewModel
{
	public CategoryElementViewModel(Category category, int index, Action<int> onSelectCallback)
		:base(index, onSelectCallback, string.Format("02merchandize/{0}", category.SpriteName), null, false)
	{	
		Category = category;		
	}
	
	public Category Category
	{
		get; 
		protected set;
	}
	
	public string RawSpriteName
	{
		get { return Category.SpriteName; }
	}
}    
