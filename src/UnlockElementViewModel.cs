/*
 * Holds a product's name, brand and thumbnail for one element, reusing its parent's
 * UserDataService. The values are set once in the constructor and never raise notifications.
 */
using Cirrious.MvvmCross.ViewModels;

public class UnlockElementViewModel : BaseViewModel
{
    public UnlockElementViewModel(BaseViewModel parent, string productName, string brandName, string thumbnail)
    {
        Parent = parent;

        this.UserDataService = parent.UserDataService;

        ProductName = productName;
        BrandName = brandName;
        Thumbnail = thumbnail;
    }

    public string ProductName { get; private set; }

    public string BrandName { get; private set; }

    public string Thumbnail { get; private set; }
}
