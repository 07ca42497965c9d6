/*
 * Lays out collection cells in one horizontal row of varying widths: each sprite is scaled to a
 * fixed height, and each cell is centred just right of the previous one.
 */
using System;
using Cirrious.MvvmCross.Binding.Unity.Views;
using UIKit;
using Assets.Project.Views.UI;
using UnityEngine;

public class DynamicWidthCollectionViewSource : MvxCollectionViewSource
{
	int _height;
	int _padding;
	
    public DynamicWidthCollectionViewSource(UICollectionView collectionView, int height, int padding )
        : base(collectionView)
    {
		_height = height;
		_padding = padding;
    }
	
	public override void WillDisplayCell (UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath)
	{
		ElementView e = cell.GetComponent<ElementView>();
		if(e == null)
			return;

		e.Height = _height;
		// Under Free, MakePixelPerfect applies the native size; switching to BasedOnHeight then
		// lets the width follow when the height is set.
		e.Sprite.keepAspectRatio = UIWidget.AspectRatioSource.Free;
		e.Sprite.MakePixelPerfect();
		e.Sprite.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;
		e.Sprite.height = _height;
		e.Sprite.MarkAsChanged();

		if(e != null)
		{
			if(indexPath.Index>0)
			{
				// Relies on the previous cell having been positioned already.
				ElementView prev = collectionView.ChildList[indexPath.Index-1].GetComponent<ElementView>();
				
				e.transform.localPosition = prev.transform.localPosition;
				// Positions are centres, and the division is integer: previous at x=50 with width
				// 100, this width 60, padding 10 gives 50+50+30+10=140.
				e.transform.localPosition += new Vector3(prev.Sprite.width/2 + e.Sprite.width/2 + _padding, 0, 0);
			}
			else
			{
				//first one should be at half width as we left align the container
				e.transform.localPosition = new Vector3(e.Sprite.width/2 ,0,0);
			}
		}
		
	}
}
