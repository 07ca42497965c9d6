/*
 * Shows a popover whose ArrowButton runs the view model's StockCommand and whose Arrow is switched
 * on after a random delay.
 */
using UnityEngine;
using System.Collections;
using Cirrious.MvvmCross.Binding.BindingContext;

public class FurnitureStockPopover : BaseView<FurnitureViewModel>
{
    public GameObject Arrow;
	public float MaxDelay;
	
	public UIButton ArrowButton;
	
	public UIFollow Follow;

	protected override void Awake ()
	{
		base.Awake ();

        this.DelayBind(_ => {
			this.CreateBindingSet<FurnitureStockPopover, FurnitureViewModel>()
				.Bind(ArrowButton).To(vm => vm.StockCommand)
				.Apply();
		});
		// Random.Range picks a float from 0 to MaxDelay, so popovers created together show their
		// arrows at different moments.
		this.StartCoroutine(this.ArrowSetActive(Random.Range(0, this.MaxDelay)));
    }

    private IEnumerator ArrowSetActive(float delay)
    {
        yield return new WaitForSeconds(delay);
		
		this.Arrow.SetActive(true);
    }
}
